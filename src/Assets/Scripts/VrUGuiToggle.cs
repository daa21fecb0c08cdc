/*
 * A gaze toggle. Activate flips isOn before raising OnValueChanged, so listeners read the new
 * state. Gaze tints the Image when there is one, and OnEnable restores the normal colour. Unlike
 * VrUGuiButton it has no disabled state, so IsGazeable alone decides gaze activation.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class VrUGuiToggle : MonoBehaviour, iVrGui
{
    public Color ColorNormal = Color.white;
    public Color ColorGazeOver = Color.yellow;

    public bool IsGazeable;

    /// <summary>
    /// raised by Activate only, never when IsOn is set from code
    /// </summary>
    public UnityEvent OnValueChanged;

    [SerializeField]
    private bool isOn;

    public bool IsOn
    {
        get { return isOn; }
        set { isOn = value; }
    }

    private void OnEnable()
    {
        ShowColor(ColorNormal);
    }

    public void Activate()
    {
        isOn = !isOn;
        OnValueChanged.Invoke();
    }

    public void OnGazeEnter()
    {
        ShowColor(ColorGazeOver);
    }

    public void OnGazeLeft()
    {
        ShowColor(ColorNormal);
    }

    public bool IsGazeActivatable()
    {
        return IsGazeable;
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
