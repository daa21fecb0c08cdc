/*
 * Gaze- and click-driven button whose Renderer material color tweens over 0.25 s: to ColorNormal
 * on enable and gaze leave, ColorGazeOver on gaze enter, and ColorClicked on Activate, which also
 * invokes OnClicked. Mouse clicks reach Activate only when isMouseClickable is set, and IsGazeable
 * decides whether gazing alone can activate it. Activate, OnGazeEnter and OnGazeLeft do nothing
 * while currentState is Disabled.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class VrGuiButton : MonoBehaviour, iVrGui
{
    public Color ColorNormal = Color.white;
    public Color ColorGazeOver = Color.yellow;
    public Color ColorClicked = Color.blue;
    public Color ColorDisabled = Color.gray;
    
    public bool IsGazeable;
    public bool isMouseClickable;


    private ButtonState currentState;
    public UnityEvent OnClicked;

    // Use this for initialization
    void Start ()
    {
        DG.Tweening.DOTween.Init();
    }

    public void OnMouseDown()
    {
        if (!this.isMouseClickable)
        {
            return;
        }
        Activate();
    }

    public void OnEnable()
    {
        this.ShowVisualForState(ButtonState.Normal);
    }

    public void Activate()
    {
        if (this.currentState != ButtonState.Disabled)
        {
            ShowVisualForState(ButtonState.Clicked);
            OnClicked.Invoke();
        }
    }

    public void OnGazeEnter()
    {
        if (this.currentState != ButtonState.Disabled)
        {
            ShowVisualForState(ButtonState.GazeOver);
        }
    }

    public void OnGazeLeft()
    {
        if (this.currentState != ButtonState.Disabled)
        {
            ShowVisualForState(ButtonState.Normal);
        }
    }

    public bool IsGazeActivatable()
    {
        return this.IsGazeable;
    }

    private void ShowVisualForState(ButtonState state)
    {
        Renderer ren = GetComponent<Renderer>();

        switch (state)
        {
            case ButtonState.Normal:
                DOTween.To(() => ren.material.color, x => ren.material.color = x, this.ColorNormal, 0.25f);
                break;
            case ButtonState.GazeOver:
                DOTween.To(() => ren.material.color, x => ren.material.color = x, this.ColorGazeOver, 0.25f);
                break;
            case ButtonState.Clicked:
                DOTween.To(() => ren.material.color, x => ren.material.color = x, this.ColorClicked, 0.25f);

                // The return tween waits 0.25 s, the length of the first one: gazeable buttons go
                // back to the normal color, others to the gaze-over color.
                if(this.IsGazeable){
                    DOTween.To(() => ren.material.color, x => ren.material.color = x, this.ColorNormal, 0.25f).SetDelay(0.25f);
                }
                else
                {
                    DOTween.To(() => ren.material.color, x => ren.material.color = x, this.ColorGazeOver, 0.25f).SetDelay(0.25f);
                }
                break;
        }

    }

    enum ButtonState
    {
        Normal,
        GazeOver,
        Clicked,
        Disabled
    }
}
