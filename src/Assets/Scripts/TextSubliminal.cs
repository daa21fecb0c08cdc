/*
 * One fading text element. Start records its scale and hides it by zeroing the alpha of a child
 * CanvasGroup or TextMeshPro, chosen by RenderMode. Each Appear scales the recorded size by a
 * random factor between minScale and maxScale, then tweens that alpha up to MaxAlpha, holds it,
 * and tweens it back to 0. The parameterless Appear uses the public timing fields, which a caller
 * can set first.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class TextSubliminal : Subliminal
{
    public enum Mode
    {
        /// <summary>
        /// Selects which child component's alpha is animated; SetText only changes the text in
        /// Mode_3dMesh.
        /// </summary>
        Mode_GuiCanvas = 0
        , Mode_3dMesh = 1
    }

    /**
        *for debugging, set this to true to show the object for some time and position it in the view area.
        * */
    public bool debugAppear = false;

    public float MaxAlpha = 1f;
    public float FadeInTime = 0.1337f;
    public float FadeOutTime = 0.1337f;
    public float StayTime = 0.1337f;


    public Mode RenderMode;

    private Vector3 originalScale;
    public float minScale = 1f;
    public float maxScale = 1f;

    void Start()
    {
        wakeDotween();

        originalScale = this.transform.localScale;

        switch(this.RenderMode)
        {
            case Mode.Mode_GuiCanvas:
                CanvasGroup canvasGroup = this.gameObject.GetComponentInChildren<CanvasGroup>();
                canvasGroup.alpha = 0;

                break;
            case Mode.Mode_3dMesh:
                TextMeshPro textMesh = this.gameObject.GetComponentInChildren<TextMeshPro>();
                textMesh.alpha = 0;
                break;
        }
    }

    void wakeDotween()
    {
        DG.Tweening.DOTween.Init();
    }

    private void Update()
    {        
        if (debugAppear)
        {
            // Cleared at once so one tick of the flag shows the text once.
            debugAppear = false;
            this.Appear(FadeInTime, StayTime, FadeOutTime);
        }
    }

    public void Appear(float fadeIn, float stay, float fadeout)
    {
        float newScale = Random.Range(minScale, maxScale);
        this.transform.localScale = originalScale * newScale;

        // Negative durations are clamped to 0.
        fadeIn = Mathf.Max(0, fadeIn);
        stay = Mathf.Max(0, stay);
        fadeout = Mathf.Max(0, fadeout);

        switch (this.RenderMode)
        {
            case Mode.Mode_GuiCanvas:
                CanvasGroup canvasGroup = this.gameObject.GetComponentInChildren<CanvasGroup>();
                DOTween.To(() => canvasGroup.alpha, x => canvasGroup.alpha = x, MaxAlpha, fadeIn);
                // Both tweens start now; the fade-out is delayed by stay plus fadeIn so it begins
                // when the hold ends, e.g. 0.1337 + 0.1337 puts it at about 0.27 s.
                DOTween.To(() => canvasGroup.alpha, x => canvasGroup.alpha = x, 0, fadeout).SetDelay(stay + fadeIn);
                break;
            case Mode.Mode_3dMesh:
                TextMeshPro textMesh = this.gameObject.GetComponentInChildren<TextMeshPro>();
                DOTween.To(() => textMesh.alpha, x => textMesh.alpha = x, MaxAlpha, fadeIn);
                DOTween.To(() => textMesh.alpha, x => textMesh.alpha = x, 0, fadeout).SetDelay(stay + fadeIn);
                break;
        }
    }



    public void SetText(string lineText)
    {
        if(this.RenderMode == Mode.Mode_3dMesh)
        {
            var textMesh = this.gameObject.GetComponentInChildren<TextMeshPro>();
            textMesh.text = lineText;
                
        }
    }

    public void Appear()
    {
        this.Appear(FadeInTime, StayTime, FadeOutTime);
    }
}
