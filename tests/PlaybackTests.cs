// Session playback, the hypno script, text and picture subliminals, spirals and fader, brain sync, the in-session
// menu, and quitting and shortcuts, from the hub's Play button.
using System;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlaybackTests : EngineTest
{
    // Imports a session into the library (from the hub's main menu) the way the file import does.
    void Import(Session session)
    {
        // Import starts the program only when the hub isn't already loaded, so a test can import
        // again after a session has returned it to the hub.
        if (!Loaded("hub"))
        {
            StartToMenu();
        }
        // The archive is written into the data folder and unzipped from there; the handler puts it
        // under Sessions/calm, which is the folder the bare-session test later trims.
        File.WriteAllBytes(Path.Combine(Data, "s.torrador"), SessionFiles.Archive(session, "calm"));
        Assert.True(TorradorFileHandler.UnzipTemporaryFile(Path.Combine(Data, "s.torrador")));
    }

    // Selects a library entry, clicks the given toggles of its details, then Play; SecondsToStart (5 s) begins.
    static SessionManager Play(string title, params string[] clicks)
    {
        Do("click Library");
        // Half a second passes between opening the library and clicking an entry, and again after
        // Play, so that Find returns the session player's manager.
        Run(0.5f);
        Do("click " + title);
        foreach (string click in clicks)
        {
            Do("click " + click);
        }
        Do("click Play");
        Run(0.5f);
        return Find<SessionManager>();
    }

    SessionManager Play(Session session, params string[] clicks)
    {
        Import(session);
        // The library lists an entry under the session's Name, which is why that is the title
        // clicked.
        return Play(session.Name, clicks);
    }

    static Session Calm(Action<Session> change = null)
    {
        // A null change leaves the defaults of SessionFiles.New: six seconds of audio, a two-line
        // script, two subliminal words, beats and strobe.
        Session session = SessionFiles.New("Calm");
        change?.Invoke(session);
        return session;
    }

    /// <summary>
    /// Counts the camera's children with names ending in "(Clone)", such as the pooled text
    /// subliminals; here two at the start and none once the hub is back.
    /// </summary>
    static int Clones() { return Camera.main.transform.Cast<Transform>().Count(t => t.name.EndsWith("(Clone)")); }

    [Fact]
    public void CustomSessionPlaysItsPartsThenReturnsToHub()
    {
        SessionManager session = Play(Calm());
        Assert.True(Named("Tunnel").activeSelf);
        Assert.False(Named("Classic").activeSelf);
        Assert.Equal(6f, session.AudioFile.clip.length, 3);
        Assert.Equal(6f, Field<float>(session, "sessionLength"), 3);
        Assert.Equal(2, Clones());
        // Play already ran 0.5 s, so this reaches 4.5 s, still inside the 5 s countdown; the next
        // second crosses it and the audio and script begin.
        Run(4);
        Assert.False(session.AudioFile.isPlaying);
        Assert.DoesNotContain("[Hypno Line]", Output);
        Run(1);
        Assert.True(session.AudioFile.isPlaying);
        Assert.Contains("[Hypno Line] Relax", Output);
        Assert.Contains("[Subliminal] ", Output);
        Assert.Equal(2, session.PictureSubliminalManager.textures.Count);
        Assert.True(session.MindSyncManager.Sinus.gameObject.activeSelf);
        // At 11 s the 6 s session has run out but the player scene is still loaded; only by 12 s
        // is the hub back and the clones gone.
        Run(5.5f);
        Assert.True(Loaded("SessionPlayer"));
        Run(1);
        Assert.True(Loaded("hub"));
        Assert.False(Loaded("SessionPlayer"));
        Assert.Equal(0, Clones());
    }

    [Fact]
    public void LoopingSessionRestartsUnlessOverridden()
    {
        SessionManager session = Play(Calm(s => s.IsLooping = true));
        // Countdown, the 6 s audio and a second more: a looping session is still playing, and
        // "Relax" shows twice because the script ran again.
        Run(5 + 6 + 1);
        Assert.True(Loaded("SessionPlayer"));
        Assert.Equal(2, Output.Split("[Hypno Line] Relax").Length - 1);
        Assert.Equal(-1f, Field<float>(session.MindSyncManager, "sessionTime"));

        Do("key Escape");
        Run(2);
        // Toggle_Override turns looping off for this play, so the same 12 s ends in the hub.
        Play("Calm", "Toggle_Override");
        Run(5 + 6 + 1);
        Assert.True(Loaded("hub"));
    }

    [Fact]
    public void BareSessionLastsLongWithItsPartsOff()
    {
        // Every part is switched off and the pictures folder is deleted, so nothing gives the
        // session a length. Its length falls to 60000, far past the 20 s run, and each manager
        // stays disabled.
        Import(Calm(s => { s.audiofile = null; s.textScript = ""; s.textSubliminals = null; s.mindSyncSettings.UseBinauralBeats = s.mindSyncSettings.UseSlowStrobe = false; }));
        Directory.Delete(Path.Combine(Sessions, "calm", "sublimpics"), true);
        SessionManager session = Play("Calm");
        Assert.Equal(60000f, Field<float>(session, "sessionLength"));
        Assert.False(session.MindSyncManager.gameObject.activeSelf);
        Assert.False(session.TextSubliminalsManager.enabled);
        Assert.False(session.PictureSubliminalManager.enabled);
        Assert.False(session.HypnoScript.gameObject.activeSelf);
        Run(20);
        Assert.True(Loaded("SessionPlayer"));
        Assert.DoesNotContain("[Subliminal]", Output);
        Assert.DoesNotContain("[Hypno Line]", Output);
    }

    [Fact]
    public void BuiltInSessionsPlayTheirOwnLines()
    {
        StartToMenu();
        SessionManager session = Play("Mindless Trance");
        Assert.Equal(497.4f, Field<float>(session, "sessionLength"), 3);
        Assert.Equal("placeholder", session.PictureSubliminalManager.textures.Single().name);
        // 6 s in, a built-in session has loaded its own script scene in place of a text script.
        Run(5.5f);
        Assert.True(Loaded(Scenes.BuiltInScript));
        Assert.Contains("[Hypno Line] Ready for Mindless Trance!", Output);
        Assert.Contains("[Subliminal] ", Output);
        Assert.Same(session.PictureSubliminalManager.textures[0], session.PictureSubliminalManager.SublimPics.Single().GetComponent<Renderer>().material.mainTexture);
        Assert.True(session.MindSyncManager.Sinus.gameObject.activeSelf);
        Assert.True(session.MindSyncManager.Strobe.gameObject.activeSelf);

        Do("key Escape");
        Run(2);
        Play("Retro Hypno");
        // The "Hello" line shows by 6.5 s; "Breathe" is absent at 12 s and present at 13 s.
        Run(6);
        Assert.Contains("[Hypno Line] Hello", Output);
        Run(5.5f);
        Assert.DoesNotContain("[Hypno Line] Breathe", Output);
        Run(1);
        Assert.Contains("[Hypno Line] Breathe", Output);
    }

    [Fact]
    public void HypnoScriptShowsEachLineForItsTime()
    {
        // Each line reads start|duration|text, and the length is the last line's end, 4.5 + 3 =
        // 7.5. Times: at 4.5 s nothing shows. At 6.5 s (script time 1.5) "One" is at full alpha.
        // At 8.2 s (3.2, past its end) it has faded out. At 9.1 s (4.1) the old text still sits
        // there. At 10 s (5.0) "Two" is fully shown.
        SessionManager session = Play(Calm(s => s.textScript = "1|2|One\n4.5|3|Two"));
        Assert.Equal(7.5f, Field<float>(session, "sessionLength"));
        TextMeshPro line = Named("Hypno Line").GetComponent<TextMeshPro>();
        Run(4);
        Assert.Equal("", line.text);
        Run(2);
        Assert.Equal(("One", 1f), (line.text, line.alpha));
        Run(1.7f);
        Assert.Equal(0, line.alpha);
        Run(0.9f);
        Assert.Equal("One", line.text);
        Run(0.9f);
        Assert.Equal(("Two", 1f), (line.text, line.alpha));
    }

    [Fact]
    public void BadScriptsAreRefused()
    {
        // The second line starts at 2 s, before the first ends at 3 s. The script is refused and
        // no line shows, and the 6 s audio sets the length.
        SessionManager session = Play(Calm(s => s.textScript = "0|3|Relax\n2|1|Deeper"));
        Assert.Equal(6f, Field<float>(session, "sessionLength"), 3);
        Run(6);
        Assert.DoesNotContain("[Hypno Line]", Output);
        // A line missing its text, a start that isn't a number, and a blank text are each refused.
        foreach (string bad in new[] { "0|1", "x|1|a", "0|1| " })
        {
            Assert.False(session.HypnoScript.InitWithTextScript(bad));
        }
    }

    [Fact]
    public void TextSubliminalsComeFromAPoolGrownForTheirSettings()
    {
        // With these settings the pool holds four texts, all parented to the camera.
        SessionManager session = Play(Calm(s => s.TextSubliminalsSettings = new Session.SubliminalSettings { StayMin = 1, StayMax = 1, MaxOpacity = 0.5f, Interval = 0.5f, ScaleMin = 2, ScaleMax = 3 }));
        TextSubliminal[] pool = session.TextSubliminalsManager.SublimTexts.ToArray();
        Assert.Equal(4, pool.Length);
        Assert.All(pool, t => Assert.Equal(Camera.main.transform, t.transform.parent));
        // At 1.5 s after Play the first two texts are at MaxOpacity 0.5; by 2.3 s the first has
        // faded to nothing.
        Run(1);
        Assert.All(pool.Take(2), t => Assert.Equal(0.5f, t.GetComponentInChildren<TextMeshPro>().alpha, 3));
        Run(0.8f);
        Assert.Equal(0, pool[0].GetComponentInChildren<TextMeshPro>().alpha, 2);
        Run(0.2f);
        foreach (TextSubliminal text in pool)
        {
            Vector3 p = text.transform.localPosition;
            // Words come from "Obey\nSleep", scales from 2–3, and positions stay within ±2 in x
            // and y and 5–7 in depth.
            Assert.Contains(text.GetComponentInChildren<TextMeshPro>().text, new[] { "Obey", "Sleep" });
            Assert.InRange(text.transform.localScale.x, 2, 3);
            Assert.True(Math.Abs(p.x) <= 2 && Math.Abs(p.y) <= 2 && p.z >= 5 && p.z <= 7);
        }
    }

    [Fact]
    public void PictureSubliminalsKeepTheirAspectAndFade()
    {
        // One picture cycles about once a second: fade in 0.2 s, stay 0.3 s, fade out 0.2 s.
        SessionManager session = Play(Calm(s => s.ImageSubliminalsSettings = new Session.SubliminalSettings { FadeInTime = 0.2f, FadeOutTime = 0.2f, StayMin = 0.3f, StayMax = 0.3f, MaxOpacity = 0.6f, ScaleMin = 2, ScaleMax = 3 }));
        PictureSubliminalManager pictures = session.PictureSubliminalManager;
        PictureSubliminal pic = pictures.SublimPics.Single();
        Run(0.3f);
        for (int i = 0; i < 4; i++)
        {
            // The checks fall at 1.3, 2.3, 3.3 and 4.3 s, when the picture is held at 0.6, and at
            // 1.8 s and so on, when it is gone.
            Run(0.5f);
            Material m = pic.GetComponent<Renderer>().material;
            Vector3 p = pic.transform.localPosition, scale = pic.transform.localScale;
            Assert.Equal(0.6f, m.color.a, 3);
            // The quad's x:y ratio matches its texture (8×4 gives 2, 2×6 gives 1/3). Its longer
            // side lies within the 2–3 scale, and it sits 1–3 units off centre vertically.
            Assert.Equal((float)m.mainTexture.width / m.mainTexture.height, scale.x / scale.y, 3);
            Assert.InRange(Math.Max(scale.x, scale.y), 2, 3);
            Assert.True(Math.Abs(p.x) <= 2 && Math.Abs(p.y) >= 1 && Math.Abs(p.y) <= 3 && p.z >= 5 && p.z <= 7);
            Assert.Contains(m.mainTexture, pictures.textures);
            Run(0.5f);
            Assert.Equal(0, m.color.a, 3);
        }
    }

    [Fact]
    public void BrainSyncBeatGoesDownAndSplitsTheTones()
    {
        // The rate is set before Play because the generated tones depend on the output rate.
        AudioSettings.outputSampleRate = 44100; // the tones follow the device's rate
        BrainSyncDown sync = Play(Calm()).MindSyncManager;
        Assert.False(sync.Sinus.gameObject.activeSelf);
        // At 5 s the beat is near 12 Hz. Over the next 3 s, sampled every 0.05 s, it drops to
        // about 8 Hz while the strobe's alpha swings between under 0.05 and at most 0.5.
        Run(4.5f);
        Assert.InRange(sync.Sinus.BinauralFrequency, 11.5, 12);
        Material strobe = sync.Strobe.material;
        float low = 1, high = 0;
        for (int i = 0; i < 60; i++)
        {
            Run(0.05f);
            low = Math.Min(low, strobe.color.a);
            high = Math.Max(high, strobe.color.a);
        }
        Assert.InRange(sync.Sinus.BinauralFrequency, 7.5, 8);
        Assert.True(low < 0.05f && high > 0.45f && high <= 0.5f);

        // The buffer holds one second of interleaved stereo (44100 frames × 2), so a channel's
        // count of rising zero crossings is its frequency in Hz.
        float[] data = new float[44100 * 2];
        var filter = typeof(Sinus).GetMethod("OnAudioFilterRead", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
        sync.Sinus.BinauralFrequency = 10;
        filter.Invoke(sync.Sinus, new object[] { data, 2 });
        // data[n*i - n + c] is channel c of the previous frame and data[n*i + c] the current one;
        // a negative-to-nonnegative step counts as one rise.
        Func<int, int, int> rises = (c, n) => Enumerable.Range(1, 44099).Count(i => data[n * i - n + c] < 0 && data[n * i + c] >= 0);
        // With a beat of 10, left rises about 435 times and right about 445: the two tones sit the
        // beat apart.
        Assert.InRange(rises(0, 2), 434, 436);
        Assert.InRange(rises(1, 2), 444, 446);
        // Takes the peak of each 96-sample block (900 blocks) and returns the smallest. Steady
        // tones keep every block above 0.04; isochronic pulses leave some block near silence.
        Func<float> quietest = () => Enumerable.Range(0, 900).Min(b => Enumerable.Range(0, 96).Max(i => Math.Abs(data[b * 96 + i])));
        Assert.True(quietest() > 0.04f);
        sync.Sinus.useIsochronics = true;
        filter.Invoke(sync.Sinus, new object[] { data, 2 });
        Assert.True(quietest() < 0.01f);

        // a mono output gets the left tone
        sync.Sinus.useIsochronics = false;
        data = new float[44100];
        filter.Invoke(sync.Sinus, new object[] { data, 1 });
        Assert.InRange(rises(0, 1), 434, 436);
    }

    [Fact]
    public void SoundAndStrobeFollowTheSessionAndThePrefs()
    {
        // The session turns the strobe off, so only the sound starts.
        BrainSyncDown sync = Play(Calm(s => s.mindSyncSettings.UseSlowStrobe = false)).MindSyncManager;
        Run(5);
        Assert.True(sync.Sinus.gameObject.activeSelf);
        Assert.False(sync.Strobe.gameObject.activeSelf);

        // With the sound pref off, the hardcoded start shows the strobe alone, even though this
        // session disabled it.
        PlayerPrefs.SetInt(SettingsUiManager.brainSyncSfxPrefString, 0);
        sync.HardcodedSessionStartNow();
        Assert.False(sync.Sinus.gameObject.activeSelf);
        Assert.True(sync.Strobe.gameObject.activeSelf);
        PlayerPrefs.SetInt(SettingsUiManager.brainSyncSfxPrefString, 1);
        // StartNow with the visual pref off gives sound without strobe.
        PlayerPrefs.SetInt(SettingsUiManager.brainSyncVfxPrefString, 0);
        sync.StartNow();
        Assert.True(sync.Sinus.gameObject.activeSelf);
        Assert.False(sync.Strobe.gameObject.activeSelf);
    }

    [Fact]
    public void SpiralsChangeByNameAndThroughTheFader()
    {
        Play(Calm());
        SpiralChanger spirals = Find<SpiralChanger>();
        ScreenFader fader = Find<ScreenFader>();
        Image screen = fader.GetComponent<Image>();
        // An unknown name leaves the current spiral; "RETRO" still finds Retro, regardless of
        // case.
        spirals.SetSpiral("none");
        Assert.True(Named("Tunnel").activeSelf);
        spirals.SetSpiral("RETRO");
        Assert.True(Named("Retro").activeSelf);
        Assert.False(Named("Tunnel").activeSelf);

        // The second call, made during the fade, does not step again. Retro stays until the screen
        // is dark, between 0.1 and 0.2 s, then gives way to Classic, and the fader is clear by 0.4
        // s.
        spirals.NextSpiral();
        spirals.NextSpiral();
        Run(0.1f);
        Assert.InRange(screen.color.a, 0.3f, 0.99f);
        Assert.True(Named("Retro").activeSelf);
        Run(0.1f);
        Assert.True(Named("Classic").activeSelf);
        Assert.False(Named("Retro").activeSelf);
        Run(0.2f);
        Assert.Equal(0, screen.color.a);
        Assert.True(Named("Classic").activeSelf);
        // After Classic the cycle wraps to Tunnel.
        spirals.NextSpiral();
        Run(0.3f);
        Assert.True(Named("Tunnel").activeSelf);

        // SetFaded shows full black at once, with no Run; FadeIn over 0.5 s is partway at 0.25 s.
        fader.SetFaded(true);
        Assert.Equal(1, screen.color.a);
        fader.ShowLoadingSpinner();
        Run(0.3f);
        Assert.Equal(1, Named("Loading Spinner").GetComponent<CanvasGroup>().alpha);
        fader.FadeIn(0.5f);
        Run(0.25f);
        Assert.InRange(screen.color.a, 0.1f, 0.9f);
    }

    [Fact]
    public void MenuOpensLocksRealignsAndQuits()
    {
        // The lock pref starts the Lock Effects toggle on, so the effects copy the head's rotation
        // every frame.
        PlayerPrefs.SetInt(SettingsUiManager.lockSpiralToHeadPrefString, 1);
        Play(Calm());
        GameObject menu = Named("Menu");
        VrUGuiToggle locked = Named("Lock Effects").GetComponent<VrUGuiToggle>();
        Transform head = Camera.main.transform, effects = Named("Effects").transform;
        Assert.False(menu.activeSelf);
        Assert.True(locked.IsOn);
        head.localRotation = Quaternion.Euler(0, 30, 0);
        Run(0.05f);
        Assert.Equal(head.rotation, effects.rotation);

        Do("key Space");
        Assert.True(menu.activeSelf);
        Run(0.5f);
        Assert.Equal(1, menu.GetComponent<CanvasGroup>().alpha);
        Assert.NotNull(Find<Staredown>());
        Do("click Next Spiral");
        Run(0.3f);
        Assert.True(Named("Retro").activeSelf);
        Assert.False(Named("Tunnel").activeSelf);
        // Unlocking shows Realign and freezes the effects: with the head turned to 60 they stay at
        // 30.
        Do("click Lock Effects");
        Assert.False(locked.IsOn);
        Assert.True(Named("Realign").activeSelf);
        head.localRotation = Quaternion.Euler(0, 60, 0);
        Run(0.05f);
        Assert.Equal(30, effects.eulerAngles.y, 2);
        // Relocking snaps the effects to the head at once; the third click unlocks again so
        // Realign can be used.
        Do("click Lock Effects");
        Assert.False(Named("Realign").activeSelf);
        Assert.Equal(60, effects.eulerAngles.y, 2);
        Do("click Lock Effects");

        // Realigning dims the menu to 0.25 and waits for a tap. Space takes the head's 90 as the
        // new direction, which then holds while the head turns to 120.
        Do("click Realign");
        Assert.True(Named("Tap To Set").activeSelf);
        Assert.Equal(0.25f, menu.GetComponent<CanvasGroup>().alpha);
        head.localRotation = Quaternion.Euler(0, 90, 0);
        Do("key Space");
        Assert.False(Named("Tap To Set").activeSelf);
        head.localRotation = Quaternion.Euler(0, 120, 0);
        Run(0.05f);
        Assert.Equal(90, effects.eulerAngles.y, 2);

        Do("click Close");
        Run(0.5f);
        Assert.False(menu.activeSelf);
        // The magnet reopens the closed menu, whose Quit Session leads back to the hub.
        Do("magnet");
        Run(1);
        Do("click Quit Session");
        Run(2);
        Assert.True(Loaded("hub"));
    }

    [Fact]
    public void NoMenuOverrideTurnsTheMenuOff()
    {
        // With the override's no-menu toggle, the menu manager is inactive, so neither Space nor
        // the magnet opens the menu.
        Play(Calm(), "Toggle_Override", "Toggle_NoMenu");
        Do("key Space");
        Do("magnet");
        Assert.False(Named("Menu Manager").activeSelf);
        Assert.False(Named("Menu").activeInHierarchy);
    }

    [Fact]
    public void QuitOnEscapeQuitToDesktopAndSleep()
    {
        StartToMenu();
        // The running program keeps the screen awake; ResetSleepTimeout hands it back to the
        // system setting.
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
        Find<SleepManager>().ResetSleepTimeout();
        Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);

        new GameObject("Quit", typeof(QuitOnEscape));
        // QuitOnEscape ignores other keys and asks to quit on Escape.
        Do("key Space");
        Assert.False(Host.QuitRequested);
        Do("key Escape");
        Assert.True(Host.QuitRequested);

        Host.QuitRequested = false;
        Find<HubSceneManager>().QuitToDesktop();
        // QuitToDesktop first shows the blackness and only requests the quit later, between 0.1
        // and 0.3 s, with the Quitting panel fully shown.
        Run(0.1f);
        Assert.True(Named("Blackness").activeSelf);
        Assert.False(Host.QuitRequested);
        Run(0.2f);
        Assert.True(Host.QuitRequested);
        Assert.Equal(1, Named("Quitting").GetComponent<CanvasGroup>().alpha);
    }

    [Fact]
    public void SessionShortcutsRealignLockAndQuit()
    {
        Play(Calm());
        FxPositionManager effects = Find<FxPositionManager>();
        Transform head = Camera.main.transform;
        GameObject shortcuts = new GameObject("Shortcuts", typeof(CardboardMagnetSensor));
        // Both shortcuts drive the same position manager from one magnet sensor.
        shortcuts.AddComponent<LockEffects>().positionManager = effects;
        shortcuts.AddComponent<RealignOnButtonPress>().positionManager = effects;
        head.localRotation = Quaternion.Euler(0, 40, 0);
        Run(0.1f);
        Assert.Equal(40, effects.transform.eulerAngles.y, 2);
        // The magnet unlocks the effects, so they stay at 40 while the head turns to 80; Space
        // realigns them to 80.
        Do("magnet");
        head.localRotation = Quaternion.Euler(0, 80, 0);
        Run(0.1f);
        Assert.Equal(40, effects.transform.eulerAngles.y, 2);
        Do("key Space");
        Assert.Equal(80, effects.transform.eulerAngles.y, 2);

        Do("key Escape");
        Run(2);
        Assert.True(Loaded("hub"));
        Play("Calm");
        // Any input, here the magnet, quits the session to the hub, and the main scene stays
        // loaded.
        new GameObject("Any Input", typeof(CardboardMagnetSensor), typeof(QuitSessionOnAnyInput));
        Run(0.1f);
        Do("magnet");
        Run(2);
        Assert.True(Loaded("hub") && Loaded("main"));
        Assert.False(Loaded("SessionPlayer"));

        // the shortcuts went with their scene: the next session's magnet opens its menu
        Play("Calm");
        // With the shortcuts gone, the magnet opens the menu and the session goes on.
        Do("magnet");
        Run(1);
        Assert.True(Loaded("SessionPlayer"));
        Assert.True(Named("Menu").activeSelf);
    }
}
