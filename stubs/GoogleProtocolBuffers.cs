// Stands in for the Google.ProtocolBuffers library. RemoteInputBridge only has
// `using Google.ProtocolBuffers;` and calls nothing of it: the namespace alone is enough.
namespace Google.ProtocolBuffers
{
    internal static class Placeholder
    {
    }
}
