using System;

/// <summary>
/// the unencrypted part of a finalized session (.mmmfinal, BinaryFormatter)
/// </summary>
[Serializable]
public class FinalSessionDescription {
    public string Name;
}
