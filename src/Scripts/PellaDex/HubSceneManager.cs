/*
 * Starts scene changes from the hub. LoadPlayer stores a session file name on a CustomSession
 * object and switches to the session player scene. LoadSession shows the loading spinner, logs a
 * tracking event and switches to the named scene. LoadSceneAsync is a coroutine that loads a scene
 * in the background and holds back its activation until loading is nearly done.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class HubSceneManager : MonoBehaviour
{
    [SerializeField]
    private ScreenFader screenFader;

    public void Start()
    {
    }

    public void LoadPlayer(string sessionName)
    {
        LoadPlayerInternal(sessionName);
    }

    private void LoadPlayerInternal(string sessionName)
    {
        CustomSession mySessionConfig = FindObjectOfType<CustomSession>();

        // If the scene has no CustomSession, one is created on a new empty GameObject, so the file
        // name always has somewhere to go.
        if (mySessionConfig == null)
        {
            var go = new GameObject();
            go.AddComponent<CustomSession>();
            mySessionConfig = go.GetComponent<CustomSession>();
        }

        mySessionConfig.sessionfile = sessionName;

        TorradorSceneManager.GetInstance().TransitionTo("SessionPlayer");
    }

    public void LoadSession(string scene)
    {
        LoadSessionInternal(scene);
    }

    public void LoadSessionInternal(string scene)
    {
        screenFader.ShowLoadingSpinner();

        IDictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "scene", scene }
            };
        TrackingManager.TrackEvent("LoadSession", parameters);

        TorradorSceneManager.GetInstance().TransitionTo(scene);
    }

    public static IEnumerator LoadSceneAsync(string scene, ScreenFader screenFader)
    {
        yield return new WaitForSeconds(1.5f);

        AsyncOperation async = SceneManager.LoadSceneAsync(scene);

        async.allowSceneActivation = false;

        // Wait until the level finish's loading.
        Debug.Log("waiting for progress>89%");
        // While activation is held back, Unity's load progress stops at 0.9 until activation is
        // allowed. The loop therefore waits for just under that value rather than 1, which would
        // never be reached.
        while (async.progress < 0.89f)
        {
            yield return null;
        }
        Debug.Log("progress>89% reached");

        if (screenFader != null)
        {
            screenFader.HideLoadingSpinner();
            yield return new WaitForSeconds(0.5f);
        }

        async.allowSceneActivation = true;
        Debug.Log("done!");
    }

    public void QuitToDesktop()
    {
        TorradorSceneManager.GetInstance().ShutDown();
    }
}
