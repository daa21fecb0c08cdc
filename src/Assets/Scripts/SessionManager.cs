/*
 * Runs one timed playback session. initFromSessionFile deserializes a session descriptor and uses
 * it to set up the spiral, the sync effects, the text and picture subliminals, the script and the
 * audio. SetTimerFromSessionLength derives a length in seconds from the audio clip and the script.
 * Update does nothing until initialized is set. It then counts down a lead-in of SecondsToStart,
 * starts every component, and counts down the session length. When that countdown ends, the
 * session either starts again or exits through QuitSessionOnEscape.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class SessionManager : MonoBehaviour {
    public bool SessionIsLooping;

    public AudioSource AudioFile;
    public HypnoScriptPresenter HypnoScript;
    public TextSubliminalsManager TextSubliminalsManager;
    public BrainSyncDown MindSyncManager;
    public float SecondsToStart = 5.0f;
    public SpiralChanger SpiralChanger;
    public PictureSubliminalManager PictureSubliminalManager;

    /// <summary>
    /// Length in seconds. It is taken from the clip length and raised to the script length when
    /// that is longer; initFromSessionFile falls back to 60000 when no audio was loaded.
    /// </summary>
    [SerializeField] private float sessionLength;
    private float timer;
    private bool sessionRunning;
    /// <summary>
    /// Gates Update. It is set once a length is known: through SetTimerFromSessionLength when a
    /// clip or script exists, through LoadClipViaRacl, or through the fallback paths.
    /// </summary>
    private bool initialized;

    [SerializeField]
    private bool OverrideForHardCodedSession;
    private bool hypnoScriptLoaded;

    private string version1PathSuffix = SessionListHandler.version1PathSuffix;
    
    // Use this for initialization
    void Start() {
        // && binds tighter than ||, so this reads as (audio source with a clip) or (a script is
        // present).
        if (AudioFile != null && AudioFile.clip != null || HypnoScript != null) {
            if (HypnoScript != null && OverrideForHardCodedSession) {
                HypnoScript.LoadHardCodedSession();
            }

            SetTimerFromSessionLength(); //session is ready now.
        }
        else if (OverrideForHardCodedSession && sessionLength > 0f) {
            timer = 1.0f;
            SetTimerFromSessionLength();
            // Set explicitly here, because SetTimerFromSessionLength only sets the flag when a
            // clip or script supplied a length.
            initialized = true;
        }
    }

    /// <summary>
    /// sessionFile is a name inside the sessions folder, and media sit in a sibling folder named
    /// after it without its extension. For example, "calm.mmmcore" gives the media folder
    /// ".../.v1Sessions/calm/" and the picture folder ".../calm/sublimpics/". Errors from File.Open
    /// or Deserialize are not caught here.
    /// </summary>
    public void initFromSessionFile(string sessionFile) {
        string pathbase = Application.persistentDataPath + "/" + version1PathSuffix;
        string filename = pathbase + "/" + sessionFile;
        string directory = pathbase + "/" + Path.GetFileNameWithoutExtension(filename) + "/";

        BinaryFormatter bf = new BinaryFormatter { Binder = new SessionBinder() };
        Session data;
        using (FileStream f = File.Open(filename, FileMode.Open)) {
            data = (Session)bf.Deserialize(f);
        }

        // When the scene's GeneralManager has overrideIsSet, its loop choice replaces the file's
        // IsLooping.
        var generalManager = FindObjectOfType<GeneralManager>();
        SessionIsLooping = data.IsLooping;
        if (generalManager.overrideIsSet) {
            SessionIsLooping = generalManager.overrideShouldLoop;
        }
        
        //load spiral 
        if (!string.IsNullOrEmpty(data.HypnoticEffect)) {
            SpiralChanger.SetSpiral(data.HypnoticEffect);
        }

        //load sync
        var dMindSyncSettings = data.mindSyncSettings;
        // The sync component runs only if the file enables binaural beats or the slow strobe.
        // Otherwise its object is deactivated, which makes isActiveAndEnabled false, so
        // StartSession and RestartSession skip it.
        if (dMindSyncSettings != null && (dMindSyncSettings.UseBinauralBeats || dMindSyncSettings.UseSlowStrobe)) {
            MindSyncManager.InitFromFileSettings(dMindSyncSettings);
        }
        else { //use none
            MindSyncManager.gameObject.SetActive(false);
        }

        //load subliminals
        if (data.textSubliminals != null && !string.IsNullOrEmpty(data.textSubliminals.Subliminals)) {
            var dsub = data.textSubliminals;
            TextSubliminalsManager.SetupWithNewSublims(dsub.Subliminals);

            // set settings before enabling gameobject (init only happens on enable)
            if (data.TextSubliminalsSettings != null)
                TextSubliminalsManager.SetSubliminalSettings(data.TextSubliminalsSettings);

            TextSubliminalsManager.gameObject.SetActive(true);
        }
        else {
            // Only the component is disabled here; the active state of its GameObject is left
            // unchanged.
            TextSubliminalsManager.enabled = false;
        }

        //load pic subliminals
        if (Directory.Exists(directory +"sublimpics/")) {

            // Every file in sublimpics is passed on, whatever its extension. An empty folder is
            // handled like a missing one.
            var filelist = new List<string>();
            filelist.AddRange(Directory.GetFiles(directory + "sublimpics/"));
            if (filelist.Count > 0) {
                PictureSubliminalManager.LoadSubliminalPictures(filelist.ToArray());

                if (data.ImageSubliminalsSettings != null)
                    PictureSubliminalManager.SetSubliminalSettings(data.ImageSubliminalsSettings);

                PictureSubliminalManager.gameObject.SetActive(true);
            }
            else {
                PictureSubliminalManager.enabled = false;
            }
        }
        else {
            PictureSubliminalManager.enabled = false;
        }

        //load commands
        bool hasTextScript = !string.IsNullOrEmpty(data.textScript);
        // The script object's active state simply follows whether the file contains script text.
        HypnoScript.gameObject.SetActive(hasTextScript); //always reset full basic functionality and hypnoscript

        if (hasTextScript) {
            // Records whether the script initialised. SetTimerFromSessionLength counts the script
            // length only when this is true, or when the session is hardcoded.
            hypnoScriptLoaded = HypnoScript.InitWithTextScript(data.textScript);
        }

        //load audiofile
        if (data.audiofile != null) {
            // The audio path is relative to the session's media folder.
            string audiofilepath = directory + data.audiofile.Path;
            Debug.Log("audiofilepath: " + audiofilepath);

            string ext = Path.GetExtension(audiofilepath);

            if (!string.IsNullOrEmpty(ext)) {
                // Extensions are compared case-insensitively. The three supported types share one
                // loader. Any other type is only logged, which leaves initialized false so the
                // fallback below applies.
                switch (ext.ToLowerInvariant()) {
                    case ".ogg":
                        LoadClipViaRacl(audiofilepath);
                        break;
                    case ".mp3":
                        LoadClipViaRacl(audiofilepath);
                        break;
                    case ".wav":
                        LoadClipViaRacl(audiofilepath);
                        break;
                    default:
                        Debug.Log("unsupported file type: " + ext);
                        break;
                }
            }
        }
        // Script-only sessions also reach this fallback, because only LoadClipViaRacl sets
        // initialized earlier. SetTimerFromSessionLength then takes max(60000, script length), so
        // the script length counts only if it is longer.
        if (!initialized) { //no audiofile, or none that could be loaded
            sessionLength = 60000.0f; //seconds
            SetTimerFromSessionLength();
            initialized = true;
        }
    }

    private void LoadClipViaRacl(string audiofilepath) {
        // The loaded clip is assigned first so that SetTimerFromSessionLength can read its length.
        var clip = RuntimeAudioClipLoader.Manager.Load(audiofilepath, true, false, true);
        AudioFile.clip = clip;
        SetTimerFromSessionLength();
        initialized = true;
    }

    /// <summary>
    /// Turns the file path into a file URI and yields the request until the clip reports Loaded.
    /// Then it assigns the clip and derives the session length, in the same way as LoadClipViaRacl.
    /// </summary>
    IEnumerator loadClip(string path) {
        var tempUri = new System.Uri(path);
        string urlpath = tempUri.AbsoluteUri;
        Debug.Log("urlpath: " + urlpath);

        using (var www = new WWW(urlpath)) {
            AudioClip clip = www.GetAudioClip(false);
            while (clip.loadState != AudioDataLoadState.Loaded) {
                Debug.Log("loading file... " + clip.loadState);
                yield return www;
            }
            AudioFile.clip = clip;

        }
        SetTimerFromSessionLength(); //session is ready now.
        initialized = true;
    }

    /// <summary>
    /// For example, a 600 s clip and a loaded 900 s script give max(600, 900) = 900. Every call
    /// also resets timer to SecondsToStart, so the lead-in restarts whenever new content is
    /// registered.
    /// </summary>
    private void SetTimerFromSessionLength() {
        if (AudioFile != null && AudioFile.clip != null) {
            sessionLength = AudioFile.clip.length;
            Debug.Log("setting sessionLength from audioclip: " + sessionLength);
            initialized = true;
        }
        
        if (HypnoScript != null) {
            if (hypnoScriptLoaded || OverrideForHardCodedSession) {
                sessionLength = Mathf.Max(sessionLength, HypnoScript.getLength());
                Debug.Log("setting sessionLength from MAX(HypnoScript,audioclip): " + sessionLength);
                initialized = true;
            }
        }
        timer = SecondsToStart;
    }

    // Update is called once per frame
    void Update() {
        if (!initialized) {
            return;
        }
        // The same timer counts the lead-in first and then the session. When it reaches zero,
        // sessionRunning decides whether to start or to end.
        if (timer > 0) {
            timer -= Time.deltaTime;

            if (timer <= 0) {
                if (!sessionRunning) {
                    StartSession();
                }
                else {
                    // This is cleared before looping; RestartSession sets it again and reloads the
                    // timer.
                    sessionRunning = false;
                    if (SessionIsLooping) {
                        RestartSession();
                        timer = sessionLength;
                    }
                    else {
                        QuitSession();
                    }
                }
            }
        }
    }

    private void QuitSession()
    {
        // If no QuitSessionOnEscape exists, nothing happens, and Update stays idle because timer
        // is no longer above zero.
        var quit = FindObjectOfType<QuitSessionOnEscape>();
        if (quit) {
            quit.ExitSession();
        }
    }

    private void RestartSession() {
        sessionRunning = true;
        timer = sessionLength;

        if (AudioFile != null) {
            AudioFile.Play();
        }

        if (HypnoScript != null) {
            HypnoScript.RestartScript();
        }

        if (MindSyncManager != null && MindSyncManager.isActiveAndEnabled) {
            // Looping sessions pass -1 instead of a length.
            MindSyncManager.SetSessionTime(SessionIsLooping ? -1 : sessionLength);
            if (OverrideForHardCodedSession) {
                MindSyncManager.HardcodedSessionStartNow();
            }
            else {
                MindSyncManager.StartNow();
            }
        }
    }

    /// <summary>
    /// Same steps as RestartSession. It marks the session running, loads the full length into the
    /// timer, plays the audio, restarts the script and starts the sync effects.
    /// </summary>
    private void StartSession() {
        sessionRunning = true;
        timer = sessionLength;

        if (AudioFile != null) {
            AudioFile.Play();
        }

        if (HypnoScript != null) {
            HypnoScript.RestartScript();
        }

        if (MindSyncManager != null && MindSyncManager.isActiveAndEnabled) {
            MindSyncManager.SetSessionTime(SessionIsLooping ? -1 : sessionLength);
            if (OverrideForHardCodedSession) {
                MindSyncManager.HardcodedSessionStartNow();
            }
            else {
                MindSyncManager.StartNow();
            }
        }
    }
}
