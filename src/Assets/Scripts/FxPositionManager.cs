using UnityEngine;

/// <summary>
/// sits on the root of the effects: places them where the head (the main camera) is and looks.
/// The effects are never parented to the camera, as it lives in another scene.
/// </summary>
public class FxPositionManager : MonoBehaviour
{
    private bool isLockedToHead;

    void Start()
    {
        if (PlayerPrefs.GetInt(SettingsUiManager.lockSpiralToHeadPrefString, 0) > 0)
        {
            LockSpiralToHead();
        }
    }

    void Update()
    {
        if (isLockedToHead)
        {
            MoveToHead();
        }
    }

    /// <summary>
    /// from now on the effects follow the head
    /// </summary>
    public void LockSpiralToHead()
    {
        isLockedToHead = true;
        MoveToHead();
    }

    /// <summary>
    /// the effects are set once where the head now is and looks, then they stay
    /// </summary>
    public void RealignSpiralToHead()
    {
        isLockedToHead = false;
        MoveToHead();
    }

    private void MoveToHead()
    {
        Camera head = Camera.main;
        if (head == null)
        {
            return;
        }
        transform.position = head.transform.position;
        transform.rotation = head.transform.rotation;
    }
}
