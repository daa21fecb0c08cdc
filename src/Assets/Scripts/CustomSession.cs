using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// carries the chosen session file from the hub to the SessionPlayer scene and hands it to its SessionManager
/// </summary>
public class CustomSession : MonoBehaviour
{
    public string sessionfile;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (scene.name == "SessionPlayer")
        {
            FindObjectOfType<SessionManager>().initFromSessionFile(sessionfile);
        }
    }
}
