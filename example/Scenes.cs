// What the scene files would hold and wire, built in code for the Unity stand-in: the persistent main scene,
// the splash, the hub, the SessionPlayer and the two built-in sessions the code holds.
using System;
using System.Collections.Generic;
using System.Linq;
using CurvedUI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Each method builds one scene's objects in code, and Register hands the builders to Host under
/// their scene names. Engine.SceneForNewObject returns the scene under construction while there is
/// one. Fields filled through Host.SetField are named by strings, so renaming such a field in its
/// class is not caught by the compiler and must be changed here too.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// These strings serve twice: as scene names in Register and as the filename of the library's
    /// built-in descriptors in Hub. Both uses must stay the same string.
    /// </summary>
    public const string BuiltInScript = "MindlessTrance";
    public const string BuiltInRetro = "RetroHypno";

    /// <summary>
    /// Three scenes share the Session builder. SessionPlayer is (false, false), the custom-file
    /// player and the scene name CustomSession waits for. MindlessTrance is built-in with the
    /// script presenter, and RetroHypno is built-in with the retro script manager.
    /// </summary>
    public static void Register()
    {
        Host.AddScene("main", MainScene);
        Host.AddScene("splash", Splash);
        Host.AddScene("hub", Hub);
        Host.AddScene("SessionPlayer", () => Session(false, false));
        Host.AddScene(BuiltInScript, () => Session(true, false));
        Host.AddScene(BuiltInRetro, () => Session(true, true));
    }

    /// <summary>
    /// SetParent with false keeps local position, rotation and scale, so values set afterwards are
    /// relative to the parent. A null parent makes the object a root.
    /// </summary>
    static GameObject Obj(string name, Transform parent, params Type[] types)
    {
        GameObject go = new GameObject(name, types);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>
    /// Each call makes its own object holding one component T and returns that component, so two
    /// Add calls never share an object.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component
    {
        return Obj(name, parent, typeof(T)).GetComponent<T>();
    }

    static GameObject Ui(string name, Transform parent, float y, params Type[] types)
    {
        // RectTransform goes first in the types so the object's transform is a RectTransform,
        // which the cast below relies on. Engine.Clone keeps that choice in every copy.
        GameObject go = Obj(name, parent, new[] { typeof(RectTransform) }.Concat(types).ToArray());
        // Only the local y is set and x stays 0, so every element is centred. With the default
        // unit scale, an element's height on its canvas is its own y plus its ancestors' y values.
        go.transform.localPosition = new Vector3(0, y, 0);
        ((RectTransform)go.transform).sizeDelta = new Vector2(400, 50);
        return go;
    }

    static TextMeshProUGUI Label(string name, Transform parent, float y, string text)
    {
        TextMeshProUGUI label = Ui(name, parent, y, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    static void Wire(UnityEventBase unityEvent, object[][] calls)
    {
        foreach (object[] call in calls)
        {
            // Entries are wired in array order. call[2] exists only when Call was given a non-null
            // argument; otherwise Host.Wire gets null.
            Host.Wire(unityEvent, (UnityEngine.Object)call[0], (string)call[1], call.Length > 2 ? call[2] : null);
        }
    }

    // A button labelled with its name; each call is { target, method[, argument] }.
    static VrUGuiButton Button(string name, Transform parent, float y, params object[][] calls)
    {
        VrUGuiButton button = Ui(name, parent, y, typeof(Image), typeof(VrUGuiButton), typeof(TextMeshProUGUI)).GetComponent<VrUGuiButton>();
        button.GetComponent<TextMeshProUGUI>().text = name;
        button.isMouseClickable = true;
        // With IsGazeable set, IsGazeActivatable is true for as long as the button is not
        // disabled.
        button.IsGazeable = true;
        Wire(button.OnClicked, calls);
        return button;
    }

    static VrUGuiToggle Toggle(string name, Transform parent, float y, params object[][] calls)
    {
        // VrUGuiToggle has no mouse flag. Its OnValueChanged fires only from Activate, after isOn
        // has flipped, so the wired update methods run on activation and never when code sets
        // IsOn.
        VrUGuiToggle toggle = Ui(name, parent, y, typeof(Image), typeof(VrUGuiToggle), typeof(TextMeshProUGUI)).GetComponent<VrUGuiToggle>();
        toggle.GetComponent<TextMeshProUGUI>().text = name;
        toggle.IsGazeable = true;
        Wire(toggle.OnValueChanged, calls);
        return toggle;
    }

    static object[] Call(object target, string method, object argument = null)
    {
        // A null argument means none: the entry then has two elements, and Wire passes null in its
        // place anyway.
        return argument == null ? new[] { target, method } : new[] { target, method, argument };
    }

    static object[][] Go(GameObject from, GameObject to)
    {
        // The destination is listed before the source, so the root holding the clicked button is
        // hidden last.
        return new[] { Call(to, "SetActive", true), Call(from, "SetActive", false) };
    }

    static GameObject Canvas(string name, Transform parent, RenderMode mode)
    {
        // Every clickable element must sit under a canvas built here. Program.Click rejects
        // targets without a CurvedUIRaycaster above them, and Program.Point measures the mouse
        // from this canvas's transform using Screen width and height, not the 1280 by 720 size set
        // here.
        GameObject canvas = Obj(name, parent, typeof(RectTransform), typeof(Canvas), typeof(CurvedUIRaycaster));
        canvas.GetComponent<Canvas>().renderMode = mode;
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1280, 720);
        return canvas;
    }

    static ScreenFader Fader()
    {
        // The fader is a root object whose Image starts as black at alpha 0. Its spinner child
        // also starts at alpha 0, and the scene's managers receive the fader by field.
        ScreenFader fader = Obj("Screen Fader", null, typeof(Image), typeof(ScreenFader)).GetComponent<ScreenFader>();
        fader.GetComponent<Image>().color = new Color(0, 0, 0, 0);
        CanvasGroup spinner = Add<CanvasGroup>("Loading Spinner", fader.transform);
        spinner.alpha = 0;
        Host.SetField(fader, "LoadingSpinner", spinner);
        return fader;
    }

    static void CameraConfig(Vector3 position)
    {
        // Builds a root object with TorradorCameraConfig at the given position. Every builder
        // except MainScene makes one.
        Obj("Scene Camera", null, typeof(TorradorCameraConfig)).transform.position = position;
    }

    static void MainScene()
    {
        GameObject player = Obj("Player", null);
        player.tag = "Player";
        GameObject head = Obj("Main Camera", player.transform, typeof(Camera));
        // The camera is a child of Player. FxPositionManager follows Camera.main, which Unity
        // finds by this MainCamera tag.
        head.tag = "MainCamera";

        Staredown gazer = Add<Staredown>("Gazer", head.transform);
        gazer.Pointer = Obj("Pointer", gazer.transform).transform;
        Renderer progress = Add<MeshRenderer>("Gaze Progress", gazer.Pointer);
        gazer.Laser = Obj("Laser", gazer.transform, typeof(MeshRenderer)).transform;
        gazer.Laser.gameObject.SetActive(false);
        gazer.MaxDistance = 20;
        // ~0 has every bit set, so the gazer's mask covers all layers up to its MaxDistance of 20.
        gazer.LayerMask = ~0;
        Host.SetField(gazer, "gazeProgressRenderer", progress);

        // The manager is created after the gazer, so the gazer receives it by field only once both
        // exist (258).
        TorradorVrManager vr = Add<TorradorVrManager>("VR Manager", null);
        GameObject left = Obj("Left Remote", player.transform);
        GameObject right = Obj("Right Remote", player.transform);
        // The remotes are children of Player but start inactive.
        left.SetActive(false);
        right.SetActive(false);
        Host.SetField(vr, "LeftRemote", left);
        Host.SetField(vr, "RightRemote", right);
        Host.SetField(vr, "controllerFadeOutSeconds", 10f);
        Host.SetField(gazer, "_vrManager", vr);

        TorradorSceneManager sceneManager = Add<TorradorSceneManager>("Scene Manager", null);
        CanvasGroup loading = Add<CanvasGroup>("Loading", sceneManager.transform);
        CanvasGroup quitting = Add<CanvasGroup>("Quitting", sceneManager.transform);
        CanvasGroup blackness = Add<CanvasGroup>("Blackness", sceneManager.transform);
        Label("Loading Text", loading.transform, 0, "Loading...");
        // All three groups start at alpha 0. Loading and Blackness are also inactive while
        // Quitting stays active, and only Loading holds a label.
        loading.alpha = quitting.alpha = blackness.alpha = 0;
        loading.gameObject.SetActive(false);
        blackness.gameObject.SetActive(false);
        Host.SetField(sceneManager, "LoadingCanvasGroup", loading);
        Host.SetField(sceneManager, "QuittingCanvasGroup", quitting);
        Host.SetField(sceneManager, "BlacknessCanvasGroup", blackness);
        Host.SetField(sceneManager, "_playerObject", player);

        // These managers keep their default values. GeneralManager.HubSceneName defaults to "hub",
        // the name Register gives the hub builder.
        Add<GeneralManager>("General Manager", null);
        Add<TorradorPersistenceManager>("Persistence Manager", null);
        Add<SleepManager>("Sleep Manager", null);
    }

    static void Splash()
    {
        CameraConfig(new Vector3(0, 1.6f, 0));
        GameObject canvas = Canvas("Splash Canvas", null, RenderMode.ScreenSpaceCamera);
        CanvasGroup group = canvas.AddComponent<CanvasGroup>();
        group.alpha = 0;
        Splashscreen splash = canvas.AddComponent<Splashscreen>();
        Host.SetField(splash, "OverallCanvasGroup", group);
        Label("Splash", canvas.transform, 0, "TORRADOR VR");
    }

    static void Hub()
    {
        CameraConfig(new Vector3(0, 1.6f, -2));
        // The fader is built first so it exists when it is handed to HubSceneManager. Hub is the
        // only camera config placed at z = -2.
        ScreenFader fader = Fader();
        HubSceneManager hubScenes = Add<HubSceneManager>("Hub Scene Manager", null);
        Host.SetField(hubScenes, "screenFader", fader);

        // A world-space canvas, unlike the splash and session menu canvases. HubMenuManager sits
        // on the canvas object itself.
        GameObject canvas = Canvas("Hub Canvas", null, RenderMode.WorldSpace);
        HubMenuManager menus = canvas.AddComponent<HubMenuManager>();
        GameObject main = Ui("MainMenuRoot", canvas.transform, 0);
        GameObject health = Ui("HealthInfoMenuRoot", canvas.transform, 0);
        GameObject library = Ui("LibraryMenuRoot", canvas.transform, 0);
        GameObject details = Ui("SessionMenuRoot", canvas.transform, 0);
        GameObject delete = Ui("DeleteMenuRoot", canvas.transform, 0);
        GameObject settings = Ui("SettingsMenuRoot", canvas.transform, 0);
        GameObject import = Ui("ImportMenuRoot", canvas.transform, 0);
        GameObject receive = Ui("ReceiveMenuRoot", canvas.transform, 0);
        // All eight roots start inactive, and only the main and health roots are handed to
        // HubMenuManager. Moving between roots otherwise comes from the Go listeners below.
        // Unity's FindObjectsOfType skips inactive objects, so Program.Click only sees the buttons
        // of open roots.
        foreach (GameObject root in new[] { main, health, library, details, delete, settings, import, receive })
        {
            root.SetActive(false);
        }
        Host.SetField(menus, "MainMenuRoot", main);
        Host.SetField(menus, "HealthInfoMenuRoot", health);

        Label("Main Title", main.transform, 250, "Main menu");
        // The main buttons step down by 70 from 150 to -200 below the title at 250. Each element
        // is 50 tall, which leaves 20 units between them.
        Button("Library", main.transform, 150, Go(main, library));
        Button("Import", main.transform, 80, Go(main, import));
        Button("Receive", main.transform, 10, Go(main, receive));
        Button("Settings", main.transform, -60, Go(main, settings));
        Button("Health Info", main.transform, -130, Go(main, health));
        // Quit calls QuitToDesktop on the hub scene manager instead of switching roots.
        Button("Quit", main.transform, -200, Call(hubScenes, "QuitToDesktop"));

        HealthInfoRoot healthInfo = health.AddComponent<HealthInfoRoot>();
        Label("Warning", health.transform, 150, "Health warning: do not use this program if you have epilepsy or a heart condition.");
        // OK and Back both lead back to the main menu. HealthInfoRoot gets both button objects by
        // field.
        Host.SetField(healthInfo, "OkButton", Button("OK", health.transform, -100, Go(health, main)).gameObject);
        Host.SetField(healthInfo, "BackButton", Button("Back", health.transform, -170, Go(health, main)).gameObject);

        SessionInfoPresenter info = details.AddComponent<SessionInfoPresenter>();
        SessionDeleteInfoPresenter deleteInfo = delete.AddComponent<SessionDeleteInfoPresenter>();
        // Both presenters get the same hub scene manager through HubScenManager.
        info.HubScenManager = hubScenes;
        deleteInfo.HubScenManager = hubScenes;

        SessionListHandler list = library.AddComponent<SessionListHandler>();
        // Each built-in entry's filename is the scene name Register gives it, and the entry is
        // marked isStandAloneScene. Both are added while the scene is built, before the list's
        // Awake.
        list.hardcodedSessions.Add(new SessionContainer.SessionDescriptor { filename = BuiltInScript, Title = "Mindless Trance", Description = "The built-in hypno script.", isStandAloneScene = true });
        list.hardcodedSessions.Add(new SessionContainer.SessionDescriptor { filename = BuiltInRetro, Title = "Retro Hypno", Description = "The retro session.", isStandAloneScene = true });
        Label("Library Title", library.transform, 300, "Library");
        Button("Back to Menu", library.transform, 250, Go(library, main));
        GameObject scroll = Ui("Scroll View", library.transform, 0, typeof(ScrollRect));
        GameObject viewport = Ui("Viewport", scroll.transform, 0);
        // Content sits 200 above the scroll view's centre and carries the VerticalLayoutGroup. The
        // list gets its transform as ScrollviewContentRoot, and the ScrollRect gets both viewport
        // and content.
        GameObject content = Ui("Content", viewport.transform, 200, typeof(VerticalLayoutGroup));
        scroll.GetComponent<ScrollRect>().viewport = (RectTransform)viewport.transform;
        scroll.GetComponent<ScrollRect>().content = (RectTransform)content.transform;
        list.ScrollviewContentRoot = content.transform;
        // The item template lives under the library root, not under Content, and stays inactive as
        // the prefab the list copies. Program.Click can match a copy by the text of its Title
        // child.
        GameObject item = Ui("Session Item", library.transform, 0, typeof(Image), typeof(VrUGuiButton), typeof(SessionContainer));
        Ui("Image", item.transform, 0, typeof(Image));
        Ui("Title", item.transform, 0, typeof(TextMeshProUGUI));
        VrUGuiButton itemButton = item.GetComponent<VrUGuiButton>();
        itemButton.isMouseClickable = itemButton.IsGazeable = true;
        // Clicking an item shows the details root, has the item's SessionContainer fill the info
        // presenter, then hides the library. Unity's Instantiate remaps references to objects
        // inside the copied hierarchy, so each copy calls its own SessionContainer. Details, info
        // and library lie outside the item, so every copy shares them.
        Wire(itemButton.OnClicked, new[] { Call(details, "SetActive", true), Call(item.GetComponent<SessionContainer>(), "SetInfoToSessionPresenter", info), Call(library, "SetActive", false) });
        item.SetActive(false);
        list.SessionItemButtonPrefab = item;

        Label("Title", details.transform, 300, "");
        Label("Description", details.transform, 250, "");
        Ui("Image", details.transform, 200, typeof(Image));
        Button("Play", details.transform, 130, Call(info, "OnPlayButton"));
        // Named "Delete Button", so its name differs from the confirming Delete button. Its
        // listeners show the delete root, pass deleteInfo to info.OnDeleteButton, then hide the
        // details root.
        Button("Delete Button", details.transform, 60, Call(delete, "SetActive", true), Call(info, "OnDeleteButton", deleteInfo), Call(details, "SetActive", false));
        Button("Back to Library", details.transform, -10, Go(details, library));
        // Worked example: the three toggles at 60, 0 and -60 under this group at -150 sit at -90,
        // -150 and -210 on the canvas. For Toggle_Loop, Program.Point puts the mouse at half the
        // screen height minus 150.
        GameObject custom = Ui("CustomSettings", details.transform, -150);
        Toggle("Toggle_Override", custom.transform, 60, Call(info, "UpdateOverrideToggle"));
        Toggle("Toggle_Loop", custom.transform, 0, Call(info, "UpdateLoopToggle"));
        Toggle("Toggle_NoMenu", custom.transform, -60, Call(info, "UpdateNoMenuToggle"));

        Label("Title", delete.transform, 300, "");
        Ui("Image", delete.transform, 250, typeof(Image));
        Label("Question", delete.transform, 200, "Delete this session?");
        Button("Delete", delete.transform, 100, Call(deleteInfo, "OnDeleteButton"));
        Button("Cancel", delete.transform, 30, Go(delete, details));
        // After a deletion the delete root closes and the library opens, not the details of the
        // deleted session.
        Wire(deleteInfo.OnDeleteFinished, Go(delete, library));

        SettingsUiManager settingsUi = settings.AddComponent<SettingsUiManager>();
        Label("Settings Title", settings.transform, 300, "Settings");
        // Each settings toggle is both handed to SettingsUiManager by field and wired to its own
        // update method. Its starting isOn is the default, false.
        Host.SetField(settingsUi, "GazeButtonsToggle", Toggle("Gaze Buttons", settings.transform, 200, Call(settingsUi, "UpdateGazeToggle")));
        Host.SetField(settingsUi, "BrainSyncVfxToggle", Toggle("Brain Sync Strobe", settings.transform, 130, Call(settingsUi, "UpdateBrainSyncVfxToggle")));
        Host.SetField(settingsUi, "BrainSyncSfxToggle", Toggle("Brain Sync Sound", settings.transform, 60, Call(settingsUi, "UpdateBrainSyncSfxToggle")));
        Host.SetField(settingsUi, "StartWithWarningToggle", Toggle("Start With Warning", settings.transform, -10, Call(settingsUi, "UpdateStartWithWarningToggle")));
        Host.SetField(settingsUi, "LockSpiralToHeadToggle", Toggle("Lock Spiral To Head", settings.transform, -80, Call(settingsUi, "UpdateLockSpiralToggle")));
        // SaveAllPrefs is listed ahead of the Go pair, so saving comes before the settings root is
        // hidden.
        Button("Save and Back", settings.transform, -200, new[] { Call(settingsUi, "SaveAllPrefs") }.Concat(Go(settings, main)).ToArray());

        SessionFileBrowseManager browse = import.AddComponent<SessionFileBrowseManager>();
        Label("Import Title", import.transform, 300, "Import a .torrador file");
        // The FileChooser sits on a child of the import root. Program's choose command can
        // therefore find it only while the import menu is open.
        browse.myFilechooser = Add<FileChooser>("File Chooser", import.transform);
        browse.OpenResultStatus = Label("Status", import.transform, 200, "");
        Button("Back from Import", import.transform, -200, Go(import, main));

        // Client and transfer server share the receive root, so they wake only once that menu is
        // shown. The client gets the server and a status label.
        TorradorClient client = receive.AddComponent<TorradorClient>();
        client.fileTransferServer = receive.AddComponent<FileTransferServer>();
        Label("Receive Title", receive.transform, 300, "Receive a session from the editor");
        client.StatusText = Label("Transfer Status", receive.transform, 200, "");
        Button("Back from Receive", receive.transform, -200, Go(receive, main));
    }

    // The SessionPlayer scene (a custom session file) or a built-in session scene.
    static void Session(bool builtIn, bool retro)
    {
        CameraConfig(new Vector3(0, 1.6f, 0));
        ScreenFader fader = Fader();
        // The spirals, the hypno text and the mind sync are all children of Effects, so they move
        // with its FxPositionManager.
        GameObject effects = Obj("Effects", null, typeof(FxPositionManager));
        SpiralChanger spirals = Add<SpiralChanger>("Spirals", effects.transform);
        Host.SetField(spirals, "ScreenFader", fader);
        foreach (string spiral in new[] { "Classic", "Tunnel", "Retro" })
        {
            // The three spiral renderers start inactive as children of the SpiralChanger.
            Obj(spiral, spirals.transform, typeof(MeshRenderer)).SetActive(false);
        }

        TextSubliminal hypnoText = Add<TextSubliminal>("Hypno Text", effects.transform);
        hypnoText.RenderMode = TextSubliminal.Mode.Mode_3dMesh;
        // The text shows through a TextMeshPro on a child object and fades in and out over 0.25 s
        // each way.
        hypnoText.FadeInTime = hypnoText.FadeOutTime = 0.25f;
        Add<TextMeshPro>("Hypno Line", hypnoText.transform);

        SessionManager session = Add<SessionManager>("Session", null);
        session.AudioFile = session.gameObject.AddComponent<AudioSource>();
        session.SpiralChanger = spirals;
        // builtIn sets this override flag, and further down it decides whether text subliminals
        // start active and sets the picture manager's override.
        Host.SetField(session, "OverrideForHardCodedSession", builtIn);
        if (retro)
        {
            // Only the retro branch sets sessionLength, to 337.5 s. Here session.HypnoScript stays
            // unassigned, and the retro manager is a root of its own.
            Add<HypnoScriptManagerRetro1>("Hypno Script", null).HypnoText = hypnoText;
            Host.SetField(session, "sessionLength", 337.5f);
        }
        else
        {
            // Custom and MindlessTrance sessions drive the text through the presenter, which also
            // gets the effects root.
            session.HypnoScript = Add<HypnoScriptPresenter>("Hypno Script", null);
            session.HypnoScript.HypnoText = hypnoText;
            session.HypnoScript.EffectRoot = effects;
        }

        GameObject textPrefab = Host.NewPrefab("Text Subliminal", typeof(TextSubliminal));
        textPrefab.GetComponent<TextSubliminal>().RenderMode = TextSubliminal.Mode.Mode_3dMesh;
        Add<TextMeshPro>("Subliminal", textPrefab.transform);
        session.TextSubliminalsManager = Add<TextSubliminalsManager>("Text Subliminals", null);
        session.TextSubliminalsManager.SublimTextPrefab = textPrefab;
        // Text subliminals start active only for built-in sessions. In SessionPlayer the manager
        // gets no Awake or Start until something activates it.
        session.TextSubliminalsManager.gameObject.SetActive(builtIn);

        session.PictureSubliminalManager = Add<PictureSubliminalManager>("Picture Subliminals", null);
        session.PictureSubliminalManager.SublimPicPrefab = Host.NewPrefab("Picture Subliminal", typeof(MeshRenderer), typeof(PictureSubliminal));
        session.PictureSubliminalManager.OverrideForHardcoded = builtIn;

        session.MindSyncManager = Add<BrainSyncDown>("Mind Sync", effects.transform);
        // Sinus and Strobe need objects of their own because BrainSyncDown switches them with
        // SetActive. Its Awake runs after the scene is built, when both are already assigned, and
        // turns both off until StartNow.
        session.MindSyncManager.Sinus = Obj("Binaural Beats", session.MindSyncManager.transform, typeof(AudioSource), typeof(Sinus)).GetComponent<Sinus>();
        session.MindSyncManager.Strobe = Add<MeshRenderer>("Strobe", session.MindSyncManager.transform);

        QuitSessionOnEscape quit = Add<QuitSessionOnEscape>("Quit Session", null);
        // MenuManager shares its object with CardboardMagnetSensor, whose static Trigger is what
        // Program's magnet command pulls.
        MenuManager menu = Obj("Menu Manager", null, typeof(MenuManager), typeof(CardboardMagnetSensor)).GetComponent<MenuManager>();
        GameObject canvas = Canvas("Menu", menu.transform, RenderMode.ScreenSpaceCamera);
        // The menu canvas is a child of the menu manager, starts at alpha 0 and is handed over as
        // MenuGameObject.
        canvas.AddComponent<CanvasGroup>().alpha = 0;
        menu.MenuGameObject = canvas;
        Button("Close", canvas.transform, 150, Call(menu, "CloseMenu"));
        Button("Next Spiral", canvas.transform, 220, Call(spirals, "NextSpiral"));
        Host.SetField(menu, "LockSpiralToHeadToggle", Toggle("Lock Effects", canvas.transform, 80, Call(menu, "UpdateLock")));
        Host.SetField(menu, "RealignButton", Button("Realign", canvas.transform, 10, Call(menu, "StartRealign")));
        Button("Quit Session", canvas.transform, -60, Call(menu, "OnClickQuit"));
        GameObject tapToSet = Label("Tap To Set", canvas.transform, -150, "Look where the effects belong and tap").gameObject;
        // The tap prompt starts inactive and reaches MenuManager by field.
        tapToSet.SetActive(false);
        Host.SetField(menu, "TapToSetText", tapToSet);
    }
}
