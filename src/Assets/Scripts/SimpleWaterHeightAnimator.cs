/*
 * Bobs the object up and down around its starting local Y. DOTween tweens currentHeight between
 * StartY ± HeightVariance/2, and Update copies that value into the position. The first tween moves
 * down for half of WaveTime. Each completion then starts a full-WaveTime tween toward the opposite
 * extreme.
 */
using DG.Tweening;
using UnityEngine;

public class SimpleWaterHeightAnimator : MonoBehaviour {
    private float StartY;
    [SerializeField]
    private float HeightVariance;
    private float currentHeight;
    [SerializeField]
    private float WaveTime = 1.0f;

    // Use this for initialization
    void Start() {
        StartY = this.transform.localPosition.y;
        currentHeight = StartY;
        DOTween.Init();
        DOTween.defaultEaseType = Ease.InOutSine;
        float heightDown = StartY - (HeightVariance / 2);
        DOTween.To(() => currentHeight, (x) => currentHeight = x, heightDown, WaveTime / 2).OnComplete(OnOscillationPeak);
    }

    private void OnOscillationPeak() {
        float lowOrHighY;
        // For example, StartY 0 and variance 2 give extremes of -1 and +1. After reaching -1, the
        // next tween targets +1.
        if (currentHeight > StartY) {
            lowOrHighY = StartY - (HeightVariance / 2);
        }
        else {
            lowOrHighY = StartY + (HeightVariance / 2);
        }
        DOTween.To(() => currentHeight, (x) => currentHeight = x, lowOrHighY, WaveTime).OnComplete(OnOscillationPeak);
    }

    // Update is called once per frame
    void Update() {
        var pos = this.transform.localPosition;
        pos = new Vector3(pos.x, currentHeight, pos.z);
        this.transform.localPosition = pos;

    }
}
