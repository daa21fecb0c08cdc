/*
 * Fades the attached UI Image's alpha with DOTween and keeps one fade tween and one pending
 * completion callback at a time. A new FadeIn or FadeOut kills the running fade and replaces its
 * callback, while the loading spinner fades on its own over a quarter second.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class ScreenFader : MonoBehaviour {
    private bool isFading = false;
    private Image Image;

    [SerializeField] private CanvasGroup LoadingSpinner;

    [SerializeField] private bool autoFade = false;
    [SerializeField] private float autoFadeTime;

    private Action onFadedAction;
    private Tween fadeTween;

    // Use this for initialization
    void Start () {
        DOTween.Init();
        Image = GetComponent<Image>();
        if (autoFade)
        {
            // Fades in, meaning alpha goes to 0, over autoFadeTime.
            FadeIn(autoFadeTime);
        }
    }

    public void FadeOut(float fadeTime, Action onFaded = null)
    {
        onFadedAction = onFaded;
        if (fadeTween != null)
            fadeTween.Kill(); // its OnComplete would fire the new onFaded
        fadeTween = DOTween.ToAlpha(() => Image.color, (color) => Image.color = color, 1, fadeTime).OnComplete(FireOnFaded);
    }

    public void FadeIn(float fadeTime, Action onFaded = null)
    {
        onFadedAction = onFaded;
        if (fadeTween != null)
            fadeTween.Kill(); // its OnComplete would fire the new onFaded
        fadeTween = DOTween.ToAlpha(() => Image.color, (color) => Image.color = color, 0, fadeTime).OnComplete(FireOnFaded);
    }

    public void ShowLoadingSpinner()
    {
        DOTween.To(() => LoadingSpinner.alpha, (alpha) => LoadingSpinner.alpha = alpha, 1,0.25f);
    }

    public void HideLoadingSpinner()
    {
        DOTween.To(() => LoadingSpinner.alpha, (alpha) => LoadingSpinner.alpha = alpha, 0,0.25f);
    }

    private void FireOnFaded()
    {
        var act = onFadedAction;
        // Cleared before the call, so if the callback starts another fade, its new callback is
        // kept and not wiped afterwards.
        onFadedAction = null;
        if (act != null)
            act();
    }

    public void SetFaded(bool fadeState)
    {
        // Sets alpha at once, with no tween and no callback.
        Color color = Image.color;
        color.a = fadeState ? 1 : 0;
        Image.color = color;
    }
}
