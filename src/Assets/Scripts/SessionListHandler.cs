using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SessionListHandler : MonoBehaviour {
    const char PATH_SEPARATOR = '/';

    List<SessionContainer.SessionDescriptor> sessionList;

    public const string version1PathSuffixOld = "v1Sessions";
    /// <summary>
    /// The dotted name is the current folder. LoadSessionList renames the undotted folder to this
    /// name when the undotted one exists.
    /// </summary>
    public const string version1PathSuffix = "."+version1PathSuffixOld;

    public List<SessionContainer.SessionDescriptor> hardcodedSessions;
    public Transform ScrollviewContentRoot;
    public Object SessionItemButtonPrefab;
    
    // Use this for initialization
    void OnEnable() {
        // The list must be loaded before the coroutine starts, because RepopulateLibraryView reads
        // sessionList.
        LoadSessionList();
        StartCoroutine(RepopulateLibraryView());
    }
    
    /// <summary>
    /// fill the viewport list with buttons
    /// </summary>
    /// <returns></returns>
    IEnumerator RepopulateLibraryView() {
        ClearList();
        for (int j = 0; j < sessionList.Count; j++) {
            // Waits one frame before each button, so a long list is built over several frames. The
            // first wait also lets the Destroy calls from ClearList take effect before new
            // children are added.
            yield return null;
            SessionContainer.SessionDescriptor sd = sessionList[j];
            GameObject newButton = Instantiate(SessionItemButtonPrefab, ScrollviewContentRoot) as GameObject;
            newButton.SetActive(true);
            SessionContainer sc = newButton.GetComponent<SessionContainer>();
            sc.session = sd;
            
            Image img = newButton.transform.Find("Image").GetComponent<Image>();
            img.sprite = sd.Icon;

            TextMeshProUGUI text = newButton.GetComponentInChildren<TextMeshProUGUI>();
            text.text = sd.Title;
        }
        yield return null;
    }


    /// <summary>
    /// remove all children in viewport
    /// </summary>
    void ClearList() {
        // Destroy is deferred to the end of the frame, so childCount stays the same inside this
        // loop.
        for (int a = ScrollviewContentRoot.childCount - 1; a >= 0; a--) {
            Destroy(ScrollviewContentRoot.GetChild(a).gameObject);
        }
    }

    /// <summary>
    /// load descriptors from disk (sessions and embedded sessions)
    /// </summary>
    void LoadSessionList() {
        // Embedded sessions go in first so they sit at the top of the list. AddRange throws if
        // hardcodedSessions is null.
        sessionList = new List<SessionContainer.SessionDescriptor>();

        //read embedded sessions
        sessionList.AddRange(GetEmbeddedSession());

        //prepare folders
        string oldfolder = Application.persistentDataPath + PATH_SEPARATOR + version1PathSuffixOld;
        string folder = Application.persistentDataPath + PATH_SEPARATOR + version1PathSuffix;

        //move if necessary
        if (Directory.Exists(oldfolder)) {
            Directory.Move(oldfolder, folder);
        }
        
        if (!Directory.Exists(folder)) return;

        //get list of descriptors on disk
        string[] files = FileManagement.ListFiles(folder, true, false);
        foreach (string file in files) {
            // GetExtension includes the dot, and the comparison is case-sensitive, so ".MMMCORE"
            // is skipped.
            if (!".mmmcore".Equals(Path.GetExtension(file)))
                continue;
            string filename = folder + PATH_SEPARATOR + file;
            BinaryFormatter bf = new BinaryFormatter { Binder = new SessionBinder() };
            Session data;
            try {
                using (FileStream f = File.Open(filename, FileMode.Open)) {
                    data = (Session) bf.Deserialize(f);
                }
            }
            catch (System.Exception e) {
                // A file that can't be read or cast is logged and skipped, so one bad file doesn't
                // empty the rest of the list.
                Debug.LogError("Could not read session " + filename + ": " + e.Message);
                continue;
            }

            SessionContainer.SessionDescriptor sd = new SessionContainer.SessionDescriptor();
            sd.isStandAloneScene = false;
            sd.Title = data.Name;
            sd.Description = data.Description;
            // The name is stored as listed. SessionManager.initFromSessionFile joins it to the
            // same dotted folder.
            sd.filename = file;
            sd.Icon = LoadIconFromSession(data);

            sessionList.Add(sd);
        }
    }
    
    
    /// <summary>
    /// tries to load a 2D Sprite from the png data stored in the Session's IconData array
    /// </summary>
    /// <param name="data"></param>
    /// <returns></returns>
    Sprite LoadIconFromSession(Session data) {
        // Sessions without a PNG get a null icon.
        if (!data.ContainsIconPng) return null;

        var bytes = data.IconData;
        // The 2x2 size is only a placeholder. LoadImage resizes the texture to the PNG's own
        // dimensions.
        Texture2D tex = new Texture2D(2, 2);
        tex.LoadImage(bytes);
        // The rect covers the whole texture, with the pivot at the bottom-left corner.
        return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.zero);
    }

    /// <summary>
    /// returns descriptors for hardcoded, embedded sessions (usually at the top of the main menu list)
    /// </summary>
    /// <returns></returns>
    List<SessionContainer.SessionDescriptor> GetEmbeddedSession() {
        return hardcodedSessions;
    }
}
