// The start and scene flow, the hub menus, and playing a built-in or a custom session.
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test sets up its situation, advances play time with Run (given in seconds), acts through Do
/// with a click or key by name, then asserts on scene objects, prefs and the printed Output.
/// </summary>
public class FlowTests : EngineTest
{
    [Fact]
    public void StartGoesFromSplashToHubThroughTransitions()
    {
        Program.Start();
        Run(0.1f);
        Assert.True(Loaded("splash"));
        Assert.Equal(Camera.main, Named("Splash Canvas").GetComponent<Canvas>().worldCamera);
        // The default of -1 tells a stored 0 apart from a missing key, so this checks that
        // starting writes the gaze-buttons pref as off within the first 0.1 s.
        Assert.Equal(0, PlayerPrefs.GetInt(SettingsUiManager.gazeButtonsPrefString, -1));

        // At 3.35 s in, the Loading overlay shows while the splash scene is still loaded; two more
        // seconds finish the swap, with the hub loaded, the splash unloaded and the overlay gone.
        Run(3.25f);
        Assert.True(Named("Loading").activeSelf);
        Assert.True(Loaded("splash"));
        Run(2);
        Assert.False(Loaded("splash"));
        Assert.True(Loaded("hub"));
        Assert.False(Named("Loading").activeSelf);
        Assert.Equal(new Vector3(0, 1.6f, -2), Named("Player").transform.position);
        Assert.False(Named("Scene Camera").activeSelf);
        Assert.Contains("[Splash] TORRADOR VR", Output);
    }

    [Fact]
    public void HubShowsWarningFirstThenMainMenuWithControllersAndPointer()
    {
        Program.Start();
        // With no prefs set, the hub opens on the health warning, and its OK button is still
        // disabled 6 s in, so the first click does nothing and only a click 5 s later reaches the
        // main menu.
        Run(6);
        Assert.True(Named("HealthInfoMenuRoot").activeSelf);
        Assert.False(Named("MainMenuRoot").activeSelf);
        Assert.True(Named("OK").GetComponent<VrUGuiButton>().IsDisabled);
        Assert.False(Named("Back").activeSelf);
        Assert.True(Find<Staredown>().gameObject.activeSelf);

        Do("click OK");
        Assert.True(Named("HealthInfoMenuRoot").activeSelf);
        Run(5);
        Do("click OK");
        Assert.True(Named("MainMenuRoot").activeSelf);

        // Health Info opened from the main menu in the same hub visit still shows OK; once the hub
        // has been loaded again through a transition, it shows Back instead.
        Do("click Health Info");
        Assert.True(Named("OK").activeSelf);
        TorradorSceneManager.GetInstance().TransitionTo("hub");
        Run(2);
        Assert.True(Named("MainMenuRoot").activeSelf);
        Do("click Health Info");
        Assert.True(Named("Back").activeSelf);
        Assert.False(Named("OK").activeSelf);
    }

    [Fact]
    public void WarningOffByPrefShowsMainMenu()
    {
        StartToMenu();
        Assert.True(Named("MainMenuRoot").activeSelf);
        Assert.False(Named("HealthInfoMenuRoot").activeSelf);
    }

    [Fact]
    public void PlaysBuiltInSceneAndCustomSessionFile()
    {
        StartToMenu();
        Do("click Library");
        Run(0.5f);
        Do("click Retro Hypno");
        Do("click Play");
        // Play logs the LoadSession analytics event with the scene name at once; the 8 s run lets
        // the transition into the built-in scene finish.
        Assert.Contains("[analytics] LoadSession: scene=RetroHypno", Output);
        Run(8);
        Assert.True(Loaded(Scenes.BuiltInRetro));
        Assert.Contains("[Hypno Line] Hello", Output);
        // Escape leaves the running session and a 2 s transition brings the hub back.
        Do("key Escape");
        Run(2);
        Assert.True(Loaded("hub"));

        Directory.CreateDirectory(Sessions);
        // A custom session archive is written into the data folder and unpacked into the library
        // with UnzipTemporaryFile; the library then lists it by its title Calm, and playing it
        // loads the SessionPlayer scene instead of a built-in one.
        File.WriteAllBytes(Path.Combine(Data, "s.torrador"), SessionFiles.Archive(SessionFiles.New("Calm"), "calm"));
        Assert.True(TorradorFileHandler.UnzipTemporaryFile(Path.Combine(Data, "s.torrador")));
        Do("click Library");
        Run(0.5f);
        Do("click Calm");
        Do("click Play");
        Run(8);
        Assert.True(Loaded("SessionPlayer"));
        Assert.Contains("[Hypno Line] Relax", Output);
    }
}
