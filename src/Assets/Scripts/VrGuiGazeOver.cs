/*
 * Hover-only iVrGui: gaze entering and leaving fire OnGazeOn and OnGazeOff, Activate does nothing,
 * and gaze never counts down to activation.
 */
using UnityEngine;

public class VrGuiGazeOver : MonoBehaviour, iVrGui
{

    public  UnityEngine.Events.UnityEvent OnGazeOn;
    public  UnityEngine.Events.UnityEvent OnGazeOff;

    public void Activate()
    {
    }

    public void OnGazeEnter()
    {
        OnGazeOn.Invoke();
    }

    public void OnGazeLeft()
    {
        OnGazeOff.Invoke();
    }

    public bool IsGazeActivatable()
    {
        return false;
    }

    public void setGazeProgress(float gazeProgress)
    {
        return;
    }    
}
