// Settings, the pointer and VR GUI, the VR platform, scene helpers and analytics.
using System;
using System.Collections.Generic;
using System.Linq;
using CurvedUI;
using TMPro;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using UnityEngine.XR;
using Xunit;
using P = TorradorVrManager.VrPlatform;

public class HubTests : EngineTest
{
    /// <summary>
    /// The order matches the pref keys in the first test and the bool arrays its asserts compare
    /// against Settings().
    /// </summary>
    static readonly string[] SettingNames = { "Gaze Buttons", "Brain Sync Strobe", "Brain Sync Sound", "Start With Warning", "Lock Spiral To Head" };

    static VrUGuiToggle Toggle(string name) { return Named(name).GetComponent<VrUGuiToggle>(); }
    static bool[] Settings() { return SettingNames.Select(n => Toggle(n).IsOn).ToArray(); }
    /// <summary>
    /// A value of 1 shows no gaze progress; about halfway through the gaze time it reads near 0.5,
    /// as the asserts after 1 s of gazing expect.
    /// </summary>
    static float Cutoff() { return Named("Gaze Progress").GetComponent<Renderer>().material.GetFloat("_Cutoff"); }

    // The mouse over a hub object, as Program's click does.
    static void Point(string name)
    {
        Program.Point(Named(name).transform);
    }

    static void Fire()
    {
        // Presses Fire1, then runs 0.05 s so the press is handled before the caller asserts.
        Host.Button("Fire1", false);
        Run(0.05f);
    }

    static T New<T>(params Type[] others) where T : Component
    {
        // Adds the extra component types first and T last, names the object after T, and returns
        // the T component.
        return new GameObject(typeof(T).Name, others.Append(typeof(T)).ToArray()).GetComponent<T>();
    }

    // A 2x2 square with its MeshCollider, facing -z (towards a ray going +z).
    static GameObject Quad(string name, Vector3 at, params Type[] types)
    {
        GameObject go = new GameObject(name, new[] { typeof(MeshCollider) }.Concat(types).ToArray());
        // Triangles 0-1-2 and 0-2-3 run clockwise seen from -z, Unity's front-face winding, so a
        // ray going +z meets the front of the square.
        Mesh mesh = new Mesh { vertices = new[] { new Vector3(-1, -1, 0), new Vector3(-1, 1, 0), new Vector3(1, 1, 0), new Vector3(1, -1, 0) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
        mesh.normals = Enumerable.Repeat(Vector3.back, 4).ToArray();
        go.GetComponent<MeshCollider>().sharedMesh = mesh;
        // Only quads built with a MeshFilter also get the mesh to render; the others keep just the
        // collider.
        go.GetComponent<MeshFilter>()?.sharedMesh = mesh;
        go.transform.position = at;
        return go;
    }

    [Fact]
    public void SettingsLoadStoreReloadStaredownAndHoldAcrossRestart()
    {
        StartToMenu();
        Do("click Settings");
        // Defaults after StartToMenu: only the two brain sync settings are on, and gaze buttons
        // being off leaves the Staredown without gazing.
        Assert.Equal(new[] { false, true, true, false, false }, Settings());
        Assert.False(Find<Staredown>().UseGazing);

        // Each click flips a toggle and writes its pref at once, so all five stored values come
        // out the inverse of the defaults.
        foreach (string name in SettingNames)
        {
            Do("click " + name);
        }
        string[] prefs = { "GazeButtons", "BrainSyncVfx", "BrainSyncSfx", "StartWithWarning", "LockSpiralToHead" };
        Assert.Equal(new[] { 1, 0, 0, 1, 1 }, prefs.Select(p => PlayerPrefs.GetInt(p, -1)));
        Assert.True(Find<Staredown>().UseGazing);
        // Setting IsOn from code leaves the pref as it was; only Save and Back stores the current
        // toggle states, which turns the sound pref back to 1.
        Toggle("Brain Sync Sound").IsOn = true;
        Assert.Equal(0, PlayerPrefs.GetInt(prefs[2], -1));
        Do("click Save and Back");
        Assert.Equal(1, PlayerPrefs.GetInt(prefs[2], -1));
        Run(3);
        Assert.False(Host.QuitRequested);

        // After a reset and restart the prefs are kept: StartWithWarning is now 1, so the warning
        // shows first, and GazeButtons is 1, so gazing is on from the start.
        Host.Reset();
        Program.Start();
        Run(6);
        Assert.True(Named("HealthInfoMenuRoot").activeSelf);
        Assert.True(Find<Staredown>().UseGazing);
        Run(5);
        Do("click OK");
        Do("click Settings");
        // Brain Sync Sound is true again because it was saved on after being switched off by the
        // click.
        Assert.Equal(new[] { true, false, true, true, true }, Settings());
    }

    [Fact]
    public void MouseClickHasCooldownAndGazeActivatesOnceAfterItsTime()
    {
        StartToMenu();
        Do("click Settings");
        VrUGuiToggle strobe = Toggle("Brain Sync Strobe");
        // With gaze buttons off, three seconds of pointing leave the toggle unchanged; pointing
        // only colours it yellow.
        Point("Brain Sync Strobe");
        Run(3);
        Assert.True(strobe.IsOn);
        Assert.Equal(Color.yellow, strobe.GetComponent<Image>().color);
        // Two fires 0.05 s apart flip the toggle once; after another 0.3 s the cooldown has passed
        // and the next fire flips it back.
        Fire();
        Fire();
        Assert.False(strobe.IsOn);
        Run(0.3f);
        Fire();
        Assert.True(strobe.IsOn);

        Run(0.3f);
        // With gaze buttons on, pointing fills the progress to about half after 1 s, flips the
        // toggle once by 2.1 s, and three more seconds of pointing do not flip it again.
        Do("click Gaze Buttons");
        Point("Brain Sync Strobe");
        Run(1);
        Assert.True(strobe.IsOn);
        Assert.InRange(Cutoff(), 0.45f, 0.6f);
        Run(1.1f);
        Assert.False(strobe.IsOn);
        Run(3);
        Assert.False(strobe.IsOn);
        // Moving the mouse off the button resets the progress to 1 and the colour to white.
        Host.MousePosition = Vector3.zero;
        Run(0.05f);
        Assert.Equal(1, Cutoff());
        Assert.Equal(Color.white, strobe.GetComponent<Image>().color);

        VrUGuiButton back = Named("Save and Back").GetComponent<VrUGuiButton>();
        // A disabled button is neither activated by gaze or fire nor coloured yellow, so the
        // settings menu stays open.
        back.IsDisabled = true;
        Point("Save and Back");
        Run(3);
        Fire();
        Assert.True(Named("SettingsMenuRoot").activeSelf);
        Assert.Equal(Color.white, back.GetComponent<Image>().color);
    }

    [Fact]
    public void KeyboardArrowsMoveSelectionWithWrapScrollAndFire()
    {
        StartToMenu();
        Staredown gazer = Find<Staredown>();
        // Keyboard control is switched on through its private field before the library opens.
        Host.SetField(gazer, "useExperimentalKeyboardControl", true);
        Do("click Library");
        Run(0.5f);
        ScrollRect scroll = Named("Scroll View").GetComponent<ScrollRect>();
        List<string> seen = new List<string>();
        foreach (string key in new[] { "Down", "Down", "Down", "Down", "Down", "Up", "Up" })
        {
            Do("key " + key + "Arrow");
            // Records the label of the object the Staredown has selected together with the scroll
            // position after each key.
            seen.Add(((MonoBehaviour)Field<iVrGui>(gazer, "currentVrGuiObject")).GetComponentInChildren<TMP_Text>().text + " " + scroll.verticalNormalizedPosition);
        }
        // Down walks Mindless Trance, Retro Hypno, Back to Menu and wraps to Mindless Trance; Up
        // from there wraps to Back to Menu. The view scrolls to 0.5 on reaching Retro Hypno, stays
        // there on Back to Menu and returns to 1 at Mindless Trance.
        Assert.Equal(new[] { "Back to Menu 1", "Mindless Trance 1", "Retro Hypno 0.5", "Back to Menu 0.5", "Mindless Trance 1", "Back to Menu 1", "Retro Hypno 0.5" }, seen);

        // Fire acts on the selected Retro Hypno entry and opens its details.
        Fire();
        Assert.True(Named("SessionMenuRoot").activeSelf);
        Assert.Contains("[Title] Retro Hypno", Output);
    }

    [Fact]
    public void MouseRayToCuiControllerClicksMouseClickableButtonsOnly()
    {
        StartToMenu();
        GameObject canvas = Named("Hub Canvas");
        canvas.AddComponent<MouseRayToCuiController>().CuiRaycaster = canvas.GetComponent<CurvedUIRaycaster>();
        // Settings is made not mouse-clickable, so a Fire1 press on it through the added
        // controller leaves the main menu up, while the same press on Library opens the library.
        Named("Settings").GetComponent<VrUGuiButton>().isMouseClickable = false;
        Point("Settings");
        Host.Button("Fire1", true);
        Run(0.05f);
        Assert.True(Named("MainMenuRoot").activeSelf);
        Point("Library");
        Host.Button("Fire1", true);
        Run(0.05f);
        Assert.True(Named("LibraryMenuRoot").activeSelf);
    }

    [Fact]
    public void RayModeFromHeadThenControllerWithLaserUntilItFades()
    {
        // These XR values make the manager detect a Vive; with refreshRate 90 the frame rate
        // target becomes 270.
        XRSettings.enabled = XRDevice.isPresent = true;
        XRSettings.loadedDeviceName = "OpenVR";
        XRDevice.model = "Vive MV";
        XRDevice.refreshRate = 90;
        PlayerPrefs.SetInt("GazeButtons", 0);
        StartToMenu();
        TorradorVrManager vr = Find<TorradorVrManager>();
        Staredown gazer = Find<Staredown>();
        Assert.Equal(P.VIVE, vr.CurrentVrPlatform);
        Assert.Equal(270, Application.targetFrameRate);
        // With no controller tracked, the gaze origin hangs under the main camera and its pointer
        // is shown.
        Assert.Same(Camera.main.transform, gazer.transform.parent);
        Assert.True(gazer.Pointer.gameObject.activeSelf);

        // The camera's local y of 148.4 plus the player's height of 1.6 puts the head at y 150, so
        // the head ray meets the 640 by 360 canvas collider straight ahead at x 0, y 150.
        Quad("Canvas Collider", Vector3.zero).transform.localScale = new Vector3(640, 360, 1);
        Camera.main.transform.localPosition = new Vector3(0, 148.4f, 0);
        Run(0.1f);
        Assert.Equal(new Vector3(0, 150, 0.01f), gazer.Pointer.position);
        Assert.False(gazer.Laser.gameObject.activeSelf);
        // Pulsing the right trigger axis activates the item under the head ray and opens the
        // library.
        Host.SetAxis("Oculus_TriggerRight", 1);
        Run(0.1f);
        Host.SetAxis("Oculus_TriggerRight", 0);
        Run(0.1f);
        Assert.True(Named("LibraryMenuRoot").activeSelf);

        GameObject right = Named("Right Remote");
        right.transform.localPosition = new Vector3(300, -1.6f, 0);
        // A tracked right hand shows Right Remote and moves the gaze origin onto it; with the
        // remote at local x 300 and y -1.6 under the player at 1.6, the pointer lands at (300, 0)
        // and the laser ends there.
        InputTracking.nodeStates.Add(new XRNodeState { nodeType = XRNode.RightHand, tracked = true, position = new Vector3(0.3f, 1, 0) });
        Run(0.1f);
        Assert.True(right.activeSelf);
        Assert.Same(right.transform, gazer.transform.parent);
        Assert.True(gazer.Laser.gameObject.activeSelf);
        Assert.Equal(new Vector3(300, 0, 0.01f), gazer.Pointer.position);
        Assert.Equal(gazer.Pointer.position, gazer.Laser.position);
        // ShowControllers(false) hides the remote at once; it is shown again for the rest of the
        // test.
        vr.ShowControllers(false);
        Assert.False(right.activeSelf);
        vr.ShowControllers(true);

        Run(8);
        // Moving the hand resets the still time: 8 s later the remote is still shown, but by 10.5
        // s it is hidden and the gaze goes back to the camera.
        InputTracking.nodeStates[0] = new XRNodeState { nodeType = XRNode.RightHand, tracked = true, position = new Vector3(0.6f, 1, 0) };
        Run(8);
        Assert.True(right.activeSelf);
        Run(2.5f);
        Assert.False(right.activeSelf);
        Assert.Same(Camera.main.transform, gazer.transform.parent);
    }

    [Fact]
    public void PlatformFromXrSettingsDecidesTriggersAndGazeOrigin()
    {
        StartToMenu();
        TorradorVrManager vr = Find<TorradorVrManager>();
        Assert.Equal(P.NONE, vr.CurrentVrPlatform);
        Assert.Equal(180, Application.targetFrameRate);
        Do("click Settings");
        VrUGuiToggle strobe = Toggle("Brain Sync Strobe");
        // At local y 128.4 plus the player's 1.6 the head points at y 130, where each case expects
        // the strobe toggle to be hit.
        Camera.main.transform.localPosition = new Vector3(0, 128.4f, 0);
        var cases = new (string device, string model, P platform, string input, bool fires)[]
        {
            ("cardboard", "", P.CARDBOARD, "Oculus_TriggerRight", false),
            ("daydream", "", P.DAYDREAM, "Daydream_TpPress", true),
            ("Oculus", "", P.OCULUS, "Oculus_TriggerLeft", true),
            ("OpenVR", "Oculus Rift CV1", P.OCULUS, "Oculus_TriggerRight", true),
            ("OpenVR", "Vive MV", P.VIVE, "Oculus_TriggerLeft", true),
            ("OpenVR", "WindowsMR", P.MIXED_REALITY, "MixedReality_TriggerRight", true),
            ("OpenVR", "WindowsMR", P.MIXED_REALITY, "Oculus_TriggerRight", false),
            ("None", "", P.NONE, "Oculus_TriggerRight", false),
        };
        foreach (var c in cases)
        {
            // Each case loads a device name and model, recomputes the platform, and checks that
            // only platform NONE falls back to the mouse.
            XRSettings.enabled = true;
            XRSettings.loadedDeviceName = c.device;
            XRDevice.model = c.model;
            vr.UpdateVrPlatform();
            Assert.Equal(c.platform, vr.CurrentVrPlatform);
            Assert.Equal(c.platform == P.NONE, Find<Staredown>().DebugUseMouse);
            bool was = strobe.IsOn;
            // The Daydream case also presses the named button before the axis pulse.
            if (c.platform == P.DAYDREAM)
            {
                Host.Button(c.input, false);
            }
            Host.SetAxis(c.input, 1);
            Run(0.1f);
            Host.SetAxis(c.input, 0);
            // The 0.4 s after release lets the click cooldown pass, so one case's press does not
            // block the next; fires says whether that input flipped the toggle.
            Run(0.4f);
            Assert.Equal(c.fires, strobe.IsOn != was);
        }
        // The last case, device None, leaves XR switched off.
        Assert.False(XRSettings.enabled);
    }

    [Fact]
    public void OldStaredownGazesPhysicsObjectsWithButtonColoursAndGazeOverEvents()
    {
        OldStaredown eye = New<OldStaredown>();
        eye.Pointer = new GameObject("Pointer").transform;
        eye.Pointer.SetParent(eye.transform, false);
        Renderer progress = New<MeshRenderer>();
        progress.transform.SetParent(eye.Pointer, false);
        // The gaze ray reaches 10 units through every layer.
        eye.MaxDistance = 10;
        eye.LayerMask = ~0;
        VrGuiButton button = Quad("Button", new Vector3(0, 0, 5), typeof(MeshRenderer), typeof(VrGuiButton)).GetComponent<VrGuiButton>();
        button.IsGazeable = true;
        Material look = button.GetComponent<Renderer>().material;
        int clicks = 0, on = 0, off = 0;
        button.OnClicked.AddListener(() => clicks++);
        VrGuiGazeOver over = Quad("Over", new Vector3(10, 0, 5), typeof(VrGuiGazeOver)).GetComponent<VrGuiGazeOver>();
        over.OnGazeOn.AddListener(() => on++);
        over.OnGazeOff.AddListener(() => off++);

        Run(0.5f);
        // The button quad is 5 units ahead, so the pointer sits at the hit distance.
        Assert.Equal(5, eye.Pointer.localPosition.z);
        // Colours are compared as strings, whose formatting rounds the channels, so small float
        // differences do not fail the check.
        Assert.Equal(Color.yellow.ToString(), look.color.ToString());
        Run(0.5f);
        Assert.InRange(progress.material.GetFloat("_Cutoff"), 0.45f, 0.6f);
        // The gaze click comes between 2.0 s and 2.1 s of gazing.
        Run(1);
        Assert.Equal(0, clicks);
        Run(0.1f);
        Assert.Equal(1, clicks);
        // The button flashes blue at some point in the next ten 0.05 s frames, then ends white.
        Assert.Contains(Color.blue.ToString(), Enumerable.Range(0, 10).Select(i => { Run(0.05f); return look.color.ToString(); }).ToList());
        Assert.Equal(Color.white.ToString(), look.color.ToString());
        // Two more seconds with Fire1 pressed add exactly one click.
        Host.Button("Fire1", true);
        Run(2);
        Assert.Equal(2, clicks);

        eye.transform.position = new Vector3(10, 0, 0);
        Run(0.5f);
        // The gaze-over object raises OnGazeOn once and shows no progress, since it has nothing to
        // click.
        Assert.Equal((1, 0), (on, off));
        Assert.Equal(1, progress.material.GetFloat("_Cutoff"));
        eye.transform.position = new Vector3(20, 0, 0);
        Run(3);
        // Looking at empty space raises OnGazeOff once, adds no click, and puts the pointer at the
        // 10 unit maximum distance.
        Assert.Equal((1, 1, 2), (on, off, clicks));
        Assert.Equal(10, eye.Pointer.localPosition.z);
    }

    [Fact]
    public void SceneHelpersMoveRotateFlipAndHideTheirObjects()
    {
        SingleEyeCamera head = New<SingleEyeCamera>(typeof(Camera));
        head.tag = "MainCamera";
        head.RenderOnlyToEye = SingleEyeCamera.Eye.Right;
        New<SimpleRotator>().rotation = new Vector3(0, 90, 0);
        New<SimpleTextureRotator>(typeof(MeshRenderer)).rotation = new Vector2(0.6f, -0.6f);
        SimpleWaterHeightAnimator water = New<SimpleWaterHeightAnimator>();
        Host.SetField(water, "HeightVariance", 2f);
        LocalPositionFixer fixer = New<LocalPositionFixer>();
        fixer.transform.localPosition = new Vector3(1, 2, 3);
        New<SyncPositionWithMainCam>().transform.localPosition = Vector3.one;
        GameObject inside = Quad("Dome", Vector3.zero, typeof(MeshFilter), typeof(ReverseNormals));
        Ray fromInside = new Ray(new Vector3(0, 0, 1), Vector3.back);
        Assert.False(Physics.Raycast(fromInside, out RaycastHit hit, 5, ~0));
        PlatformDependendGameObject windowsOnly = New<PlatformDependendGameObject>(), notOnPhones = New<PlatformDependendGameObject>();
        Host.SetField(windowsOnly, "activeOnMaskInclusion", true);
        Host.SetField(windowsOnly, "platformFilterMask", new List<RuntimePlatform> { RuntimePlatform.WindowsPlayer });
        Host.SetField(notOnPhones, "platformFilterMask", new List<RuntimePlatform> { RuntimePlatform.Android });

        // The runs below add up to 2.0 s of play.
        Run(0.05f);
        fixer.transform.localPosition = new Vector3(9, 9, 9);
        head.transform.localPosition = new Vector3(2, 5, 3);
        Run(0.5f);
        // With HeightVariance 2 the water swings between about -1 and 1, reaching the low point
        // 0.55 s in and the high point a second later.
        Assert.InRange(water.transform.localPosition.y, -1.01f, -0.95f);
        Run(1);
        Assert.InRange(water.transform.localPosition.y, 0.95f, 1.01f);
        Run(0.45f);
        // RenderOnlyToEye Right has set the camera's target eye to the right eye.
        Assert.Equal(StereoTargetEyeMask.Right, head.GetComponent<Camera>().stereoTargetEye);
        // 90 degrees per second for 2.0 s makes 180.
        Assert.InRange(Find<SimpleRotator>().transform.eulerAngles.y, 177, 183);
        // (0.6, -0.6) per second for 2.0 s gives (1.2, -1.2), and the offset is kept to its
        // fractional part (0.2, -0.2).
        Assert.Equal("(0.20, -0.20)", Find<SimpleTextureRotator>().GetComponent<Renderer>().material.mainTextureOffset.ToString());
        // The fixer puts back the local position it had at the start, undoing the move to (9, 9,
        // 9).
        Assert.Equal(new Vector3(1, 2, 3), fixer.transform.localPosition);
        // The camera's local (2, 5, 3) is added to x and z of the starting (1, 1, 1), while y
        // stays 1.
        Assert.Equal(new Vector3(3, 1, 4), Find<SyncPositionWithMainCam>().transform.localPosition);
        // ReverseNormals turns the quad to face +z, so the ray from inside now hits it and the
        // first normal reads forward.
        Assert.True(Physics.Raycast(fromInside, out hit, 5, ~0));
        Assert.Same(inside.transform, hit.transform);
        Assert.Equal(Vector3.forward, inside.GetComponent<MeshFilter>().mesh.normals[0]);
        // On this Linux player, the object limited to Windows is switched off, and the one
        // excluding only Android stays on.
        Assert.False(windowsOnly.gameObject.activeSelf);
        Assert.True(notOnPhones.gameObject.activeSelf);
    }

    [Fact]
    public void TrackingManagerPrintsEventsWithParametersUnlessDisabled()
    {
        TrackingManager.TrackEvent("Opened");
        TrackingManager.TrackEvent("LoadSession", new Dictionary<string, object> { { "scene", "Calm" } });
        TrackingManager.TrackStart();
        Assert.True(TrackingManager.AssertedTracking(true, "fine"));
        XRDevice.isPresent = true;
        XRDevice.model = "Vive MV";
        Assert.False(TrackingManager.AssertedTracking(false, "broken"));
        Analytics.enabled = false;
        TrackingManager.TrackEvent("Hidden");
        TrackingManager.TrackEvent("Hidden", new Dictionary<string, object>());

        // Events without parameters print an empty list after the colon; parameters print as
        // key=value joined by commas.
        Assert.StartsWith("[analytics] Opened: \n[analytics] LoadSession: scene=Calm\n[analytics] AppStart: product=Torrador, version=1.0, platform=LinuxPlayer, VR=no VR\n"
            + "[analytics] Failed Assertion: error description=broken, stacktrace=", Output);
        // The failed assertion line ends with the app start fields, now naming the present device
        // model, and nothing printed after it, so the events after Analytics was disabled printed
        // nothing.
        Assert.EndsWith(", product=Torrador, version=1.0, platform=LinuxPlayer, VR=Vive MV\n", Output);
    }
}
