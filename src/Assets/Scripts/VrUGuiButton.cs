/*
 * A button that gaze or click can activate. Activate raises OnClicked unless IsDisabled. The gaze
 * callbacks tint the object's Image, if it has one, and each enable resets it to ColorNormal. A
 * disabled button is not tinted on gaze enter but is still reset on gaze leave.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class VrUGuiButton : MonoBehaviour, iVrGui
{
    public Color ColorNormal = Color.white;
    public Color ColorGazeOver = Color.yellow;

    public bool IsGazeable;
    public bool isMouseClickable;
    public bool IsDisabled;

    public UnityEvent OnClicked;

    private void OnEnable()
    {
        ShowColor(ColorNormal);
    }

    public void Activate()
    {
        if (!IsDisabled)
        {
            OnClicked.Invoke();
        }
    }

    public void OnGazeEnter()
    {
        if (!IsDisabled)
        {
            ShowColor(ColorGazeOver);
        }
    }

    public void OnGazeLeft()
    {
        ShowColor(ColorNormal);
    }

    public bool IsGazeActivatable()
    {
        return IsGazeable && !IsDisabled;
    }

    private void ShowColor(Color color)
    {
        Image image = GetComponent<Image>();
        if (image != null)
        {
            image.color = color;
        }
    }
}
