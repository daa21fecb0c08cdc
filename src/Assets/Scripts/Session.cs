using System;

/// <summary>
/// a session as the desktop editor writes it (.mmmcore, BinaryFormatter)
/// </summary>
[Serializable]
public class Session {
    /// <summary>
    /// BinaryFormatter stores fields by name, so renaming or removing one breaks files already
    /// written. Moving a nested class out of Session also breaks them, because SessionBinder admits
    /// only Session's nested types.
    /// </summary>
    public string Name;
    public string Description;
    public bool IsLooping;

    /// <summary>
    /// name of the spiral, see SpiralChanger.SetSpiral
    /// </summary>
    public string HypnoticEffect;

    public MindSyncSettings mindSyncSettings;
    public TextSubliminals textSubliminals;

    /// <summary>
    /// lines of "start|stay|text", see HypnoScriptPresenter.InitWithTextScript
    /// </summary>
    public string textScript;

    public SubliminalSettings TextSubliminalsSettings;
    public SubliminalSettings ImageSubliminalsSettings;
    public AudioFile audiofile;

    public byte[] IconData;
    public bool ContainsIconPng;

    [Serializable]
    public class SubliminalSettings {
        /// <summary>
        /// BinaryFormatter sets fields without running these initializers, so the defaults hold
        /// only for settings made with new.
        /// </summary>
        public float FadeInTime = 0.4f;
        public float FadeOutTime = 0.4f;
        public float StayMin = 0.1337f;
        public float StayMax = 0.1337f;
        public float MaxOpacity = 0.3f;
        public float Interval = 1f;
        public float ScaleMin = 1f;
        public float ScaleMax = 1f;
    }

    [Serializable]
    public class MindSyncSettings {
        public bool UseBinauralBeats;
        public bool UseSlowStrobe;
    }

    [Serializable]
    public class TextSubliminals {
        /// <summary>
        /// newline separated
        /// </summary>
        public string Subliminals;
    }

    [Serializable]
    public class AudioFile {
        /// <summary>
        /// relative to the session's folder
        /// </summary>
        public string Path;
    }
}
