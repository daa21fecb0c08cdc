/*
 * Shows a session's title and icon before deletion. On the delete button, it removes the session
 * file and its same-named subdirectory from the persistent data folder, raising OnDeleteStart
 * before and OnDeleteFinished after.
 */
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class SessionDeleteInfoPresenter : MonoBehaviour {
    public HubSceneManager HubScenManager;

    private TextMeshProUGUI titleText;
    private Image iconImage;

    private string filename;
    private bool isStandAloneScene;

    public UnityEvent OnDeleteStart;
    public UnityEvent OnDeleteFinished;

    public void OnEnable()
    {
        // Children named Title and Image must exist, and SetInfo needs these lookups to have run.
        titleText = transform.Find("Title").GetComponent<TextMeshProUGUI>();
        iconImage = transform.Find("Image").GetComponent<Image>();
    }

    public void SetInfo(SessionContainer.SessionDescriptor info)
    {
        titleText.text = info.Title;
        iconImage.sprite = info.Icon;

        this.filename = info.filename;
        this.isStandAloneScene = info.isStandAloneScene;
    }

    public void OnDeleteButton()
    {
        OnDeleteStart.Invoke();
        string folderpath = Application.persistentDataPath + "/" + SessionListHandler.version1PathSuffix;
        // If the folder is missing, this returns before OnDeleteFinished is raised.
        if(!Directory.Exists(folderpath))
            return;
        string completeFilename = folderpath + "/" + filename;
        string completeFileVRSubdirectory = folderpath + "/" + Path.GetFileNameWithoutExtension(completeFilename);
        // Both parts must exist, or nothing is deleted: filename abc.zip needs both folder/abc.zip
        // and the folder folder/abc.
        if(File.Exists(completeFilename) && Directory.Exists(completeFileVRSubdirectory)) {
            Debug.Log("correctly identified files");
            Debug.Log("TODO: remove core file and path for " + filename);

            File.Delete(completeFilename);
            Directory.Delete(completeFileVRSubdirectory, true);
            
        } else {
            Debug.Log("NOT correctly identified files");
        }

        OnDeleteFinished.Invoke();
    }
}
