/*
 * Fades the splash canvas in over one second, waits TimeBeforeLoadingHub, fades it out, and then
 * transitions to the "hub" scene. Start also seeds the gaze-button preference: a stored value is
 * kept, and otherwise it defaults to on when XR is enabled.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.XR;
using Random = System.Random;

public class Splashscreen : MonoBehaviour {
    [SerializeField]
    private CanvasGroup OverallCanvasGroup;
    [SerializeField]
    private float TimeBeforeLoadingHub = 1f;
    public bool shouldGoToHub = true;
    // Use this for initialization
    void Start() {
        DOTween.Init();
        DOTween.To(() => OverallCanvasGroup.alpha, alpha => OverallCanvasGroup.alpha = alpha, 1.0f, 1.0f).OnComplete(ContinueWithCountDown);
        
        bool vrEnabled = UnityEngine.XR.XRSettings.enabled;
        // Reading the value and writing it back ensures the key exists for later readers such as
        // SettingsUiManager.
        int defaultGazeButtonsValue = PlayerPrefs.GetInt(SettingsUiManager.gazeButtonsPrefString, vrEnabled ? 1 : 0);
        PlayerPrefs.SetInt(SettingsUiManager.gazeButtonsPrefString, defaultGazeButtonsValue);

    }

    public void ContinueWithCountDown() {
        if (shouldGoToHub) {
            StartCoroutine(StartLoadingHub());
        }
    }

    IEnumerator StartLoadingHub() {
        yield return new WaitForSeconds(TimeBeforeLoadingHub);
        
        DOTween.To(() => OverallCanvasGroup.alpha, alpha => OverallCanvasGroup.alpha = alpha, 0f, 1.0f).OnComplete(LoadHub);
    }

    void LoadHub() {
        TorradorSceneManager.GetInstance().TransitionTo("hub");
    }
}
