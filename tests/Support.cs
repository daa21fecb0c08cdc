// What every test shares: a fresh engine and data folder per test (run one at a time: the engine is global
// state), the program's own start and devices (example/Program), and session files made in code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class EngineTest : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance per test, so each test gets its own temporary data folder.
    /// </summary>
    protected readonly string Data = Directory.CreateTempSubdirectory("torrador").FullName;
    readonly StringWriter output = new StringWriter();
    /// <summary>
    /// The real console writer is kept so Dispose can restore it after output has been captured.
    /// </summary>
    readonly TextWriter stdout = Console.Out;

    protected EngineTest()
    {
        Host.Reset();
        Application.persistentDataPath = Data;
        // A fixed seed makes random subliminal texts, scales and placements repeat from run to
        // run.
        UnityEngine.Random.InitState(7);
        Console.SetOut(output);
    }

    public void Dispose()
    {
        // The errors are copied before the reset, and asserted last, so that cleanup and folder
        // deletion still happen when the assert fails.
        Exception[] errors = Host.Errors.ToArray();
        Host.Reset();
        Console.SetOut(stdout);
        Directory.Delete(Data, true);
        Assert.Empty(errors);
    }

    protected string Output { get { return output.ToString(); } }
    /// <summary>
    /// The folder where imported sessions are unpacked, under the data path.
    /// </summary>
    protected string Sessions { get { return Path.Combine(Data, ".v1Sessions"); } }

    protected static void Run(float seconds) { Program.Run(seconds); }
    protected static void Do(string line) { Program.Do(line); }
    protected static T Find<T>() where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

    // An object of a loaded scene by name, inactive ones too.
    protected static GameObject Named(string name)
    {
        // Looks through the roots of these scenes in order, each searched depth-first; First
        // throws when no object has the name.
        return new[] { "main", "splash", "hub", "SessionPlayer", Scenes.BuiltInScript, Scenes.BuiltInRetro, "DontDestroyOnLoad" }
            .SelectMany(s => UnityEngine.SceneManagement.SceneManager.GetSceneByName(s).GetRootGameObjects())
            .Select(g => Search(g.transform, name)).First(g => g != null);
    }

    static GameObject Search(Transform t, string name)
    {
        // A node is checked before its children, so the first match in depth-first order wins.
        return t.name == name ? t.gameObject : t.Cast<Transform>().Select(c => Search(c, name)).FirstOrDefault(g => g != null);
    }
    protected static bool Loaded(string scene) { return UnityEngine.SceneManagement.SceneManager.GetSceneByName(scene).isLoaded; }

    // The program from its start to the hub's main menu, the warning turned off.
    protected static void StartToMenu()
    {
        // The warning pref is cleared before Start; six seconds then carry the program through to
        // the hub menu.
        PlayerPrefs.SetInt(SettingsUiManager.startWithWarningPrefString, 0);
        Program.Start();
        Run(6);
    }

    protected static T Field<T>(object target, string name)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            // DeclaredOnly on each type up the chain finds private fields of base classes, which a
            // single GetField on the derived type would miss. When no type has the field,
            // MissingFieldException is thrown.
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null)
            {
                return (T)f.GetValue(target);
            }
        }
        throw new MissingFieldException(name);
    }
}

// Sessions as the desktop editor writes them.
public static class SessionFiles
{
    public static Session New(string name)
    {
        // Defaults give a 4×2 icon, a script whose second line starts after the first ends, and an
        // audio path matching the archive's audio.wav entry.
        return new Session
        {
            Name = name,
            Description = "About " + name,
            HypnoticEffect = "Tunnel",
            textScript = "0|2|Relax\n3|2|Deeper",
            textSubliminals = new Session.TextSubliminals { Subliminals = "Obey\nSleep" },
            TextSubliminalsSettings = new Session.SubliminalSettings(),
            ImageSubliminalsSettings = new Session.SubliminalSettings(),
            mindSyncSettings = new Session.MindSyncSettings { UseBinauralBeats = true, UseSlowStrobe = true },
            audiofile = new Session.AudioFile { Path = "audio.wav" },
            IconData = Png(4, 2),
            ContainsIconPng = true,
        };
    }

    // <name>.mmmcore beside <name>/ with its audio and sublimpics/, zipped as a .torrador.
    public static byte[] Archive(Session session, string name, float audioSeconds = 6)
    {
        MemoryStream zip = new MemoryStream();
        // The archive leaves the memory stream open, so ToArray works once disposing has finished
        // the zip.
        using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            using (Stream core = archive.CreateEntry(name + ".mmmcore").Open())
            {
                // The session object is serialized with BinaryFormatter as the .mmmcore entry.
                new BinaryFormatter().Serialize(core, session);
            }
            archive.CreateEntry(name + "/audio.wav").Open().Using(s => s.Write(Wav(audioSeconds)));
            // The two picture sizes give aspects 2 and 1/3 for the aspect checks.
            archive.CreateEntry(name + "/sublimpics/a.png").Open().Using(s => s.Write(Png(8, 4)));
            archive.CreateEntry(name + "/sublimpics/b.png").Open().Using(s => s.Write(Png(2, 6)));
        }
        return zip.ToArray();
    }

    // A finalized session: <name>.mmmfinal and <name>.mmmmm, the archive encrypted the way the FileManagement stand-in decrypts
    // (or the given encrypted bytes).
    public static byte[] Finalized(Session session, string name, byte[] encrypted = null)
    {
        byte[] iv = new byte[16];
        Aes aes = Aes.Create();
        // The key is the SHA-256 of the session name plus a suffix, in UTF-32.
        aes.Key = SHA256.HashData(Encoding.UTF32.GetBytes(session.Name + "KEY_SUFFIX_PLACEHOLDER"));
        // A caller's encrypted bytes replace the real archive. Otherwise the 16-byte IV goes ahead
        // of the CBC ciphertext, so a reader can take it from the front.
        encrypted ??= iv.Concat(aes.EncryptCbc(Archive(session, name), iv, PaddingMode.PKCS7)).ToArray();
        MemoryStream zip = new MemoryStream();
        using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            // The .mmmfinal entry carries only the session's Name.
            archive.CreateEntry(name + ".mmmfinal").Open().Using(s => new BinaryFormatter().Serialize(s, new FinalSessionDescription { Name = session.Name }));
            archive.CreateEntry(name + ".mmmmm").Open().Using(s => s.Write(encrypted));
        }
        return zip.ToArray();
    }

    // A zip without a session description: the old (v1) format.
    public static byte[] OldArchive(string name)
    {
        MemoryStream zip = new MemoryStream();
        using (ZipArchive archive = new ZipArchive(zip, ZipArchiveMode.Create, true))
        {
            archive.CreateEntry(name + "/audio.wav").Open().Using(s => s.Write(Wav(1)));
        }
        return zip.ToArray();
    }

    /// <summary>
    /// Disposing each entry stream after writing completes that entry; ZipArchive in create mode
    /// allows only one open entry at a time.
    /// </summary>
    static void Using(this Stream stream, Action<Stream> write)
    {
        using (stream)
        {
            write(stream);
        }
    }

    public static byte[] Wav(float seconds)
    {
        // 8000 Hz mono 16-bit PCM: 6 s gives 48000 samples, 96000 data bytes, and a RIFF size of
        // 36 + 96000 = 96036.
        int rate = 8000, samples = (int)(rate * seconds);
        MemoryStream wav = new MemoryStream();
        BinaryWriter w = new BinaryWriter(wav);
        w.Write(Encoding.ASCII.GetBytes("RIFF"));
        w.Write(36 + samples * 2);
        w.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
        w.Write(16);
        w.Write((short)1);
        w.Write((short)1);
        w.Write(rate);
        // The byte rate is rate × 2 and the block align 2, for one 2-byte channel.
        w.Write(rate * 2);
        w.Write((short)2);
        w.Write((short)16);
        w.Write(Encoding.ASCII.GetBytes("data"));
        w.Write(samples * 2);
        for (int i = 0; i < samples; i++)
        {
            // A sine of amplitude 10000, well within the short range.
            w.Write((short)(Math.Sin(i * 0.1) * 10000));
        }
        return wav.ToArray();
    }

    public static byte[] Png(int width, int height)
    {
        MemoryStream png = new MemoryStream();
        // The pixel bytes are all zero, so every pixel is transparent black; only the size
        // matters.
        new StbImageWriteSharp.ImageWriter().WritePng(new byte[width * height * 4], width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, png);
        return png.ToArray();
    }
}
