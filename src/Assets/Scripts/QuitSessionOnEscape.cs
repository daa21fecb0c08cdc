/*
 * On Escape or a call to ExitSession, transitions to the hub scene. It uses GeneralManager's
 * HubSceneName when a GeneralManager is found, and "hub" otherwise.
 */
using UnityEngine;

public class QuitSessionOnEscape : MonoBehaviour
{
    void Update() {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            ExitSession();
        }
    }

    public void ExitSession() {
        ScreenFader fader = FindObjectOfType<ScreenFader>();
        string name = "hub";
        GeneralManager generalManager = FindObjectOfType<GeneralManager>();
        if(generalManager != null) {
            name = generalManager.HubSceneName;
        }
        TorradorSceneManager.GetInstance().TransitionTo(name);
    }
}
