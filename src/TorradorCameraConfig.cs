/*
 * Configures the scene camera placeholder. On enable it turns off every other enabled script on
 * its object; SetupCamera moves the player to this transform, copies its clear flags to the main
 * camera, then deactivates this object.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class TorradorCameraConfig : MonoBehaviour
{

    void OnEnable()
    {
        MonoBehaviour[] scripts = gameObject.GetComponents<MonoBehaviour>();

        for (int i = 0; i < scripts.Length; i++)
        {
            if (scripts[i].enabled && scripts[i] != this)
            {
                scripts[i].enabled = false;
            }
        }
    }

    public void SetupCamera()
    {
        Camera mainCam = Camera.main;
        GameObject player = TorradorSceneManager.GetInstance().GetPlayer();

        Camera camerainScene = GetComponent<Camera>();

        player.transform.position = this.transform.position;
        player.transform.rotation = this.transform.rotation;

        mainCam.clearFlags = camerainScene.clearFlags;

        HandleVRInput();

        gameObject.SetActive(false);
    }

    private void HandleVRInput()
    {
    }
}
