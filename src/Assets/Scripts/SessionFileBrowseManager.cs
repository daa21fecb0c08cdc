/*
 * Shows a file chooser when enabled. Once a file is confirmed, it hides the chooser and reports in
 * a status text whether TorradorFileHandler could unpack the file as a session.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class SessionFileBrowseManager : MonoBehaviour
{
    public FileChooser myFilechooser;
    public TextMeshProUGUI OpenResultStatus;

    private string version1PathSuffix = ".v1Sessions";

    void OnEnable()
    {
        myFilechooser.gameObject.SetActive(true);
        OpenResultStatus.gameObject.SetActive(false);
        myFilechooser.callbackYes = CallbackYes;
    }

    private void CallbackYes(string s) {
        Debug.Log("Open clicked: " + s);
        myFilechooser.gameObject.SetActive(false);
        OpenResultStatus.gameObject.SetActive(true);
        UpdateStatus("Opening " + s);
        // version1 stays false, so any .mmmfinal sessions in the unpacked folder are handled as
        // well.
        if(TorradorFileHandler.UnzipTemporaryFile(s)) {
            UpdateStatus("Done. Session added successfully");
        }
        else {
            UpdateStatus("Opening file failed, error while reading file");
        }
    }

    void UpdateStatus(string status) {
        OpenResultStatus.text = "Status: " + status;
    }
}
