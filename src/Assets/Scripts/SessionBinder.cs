using System;
using System.Runtime.Serialization;

/// <summary>
/// lets the binary formatter make only the types of a session file (Session and its parts,
/// FinalSessionDescription): a file from elsewhere could name any other type
/// </summary>
public class SessionBinder : SerializationBinder {
    public override Type BindToType(string assemblyName, string typeName) {
        // assemblyName is ignored; typeName is looked up only in the assembly that holds Session.
        Type type = typeof(Session).Assembly.GetType(typeName);
        // The DeclaringType test admits only types nested directly in Session.
        if (type != null && (type == typeof(Session) || type.DeclaringType == typeof(Session) || type == typeof(FinalSessionDescription))) {
            return type;
        }
        throw new SerializationException("Not a session type: " + typeName);
    }
}
