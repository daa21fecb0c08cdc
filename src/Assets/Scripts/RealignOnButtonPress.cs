/*
 * Calls positionManager.RealignSpiralToHead on any key press, and on a Cardboard magnet trigger
 * when this object has a CardboardMagnetSensor; positionManager must be assigned.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RealignOnButtonPress : MonoBehaviour {
    void Start () {
        var magnetSensor = GetComponent<CardboardMagnetSensor>();
        if (magnetSensor != null) {
            CardboardMagnetSensor.OnCardboardTrigger += OnCardBoardTrigger;
        }
    }

    void OnDestroy() {
        CardboardMagnetSensor.OnCardboardTrigger -= OnCardBoardTrigger;
    }

    private void OnCardBoardTrigger() {
        Realign();
    }

    public FxPositionManager positionManager;
    // Update is called once per frame
	void Update () {
        if (Input.anyKeyDown)
		{
            Realign();
        }
    }

    void Realign() {
        positionManager.RealignSpiralToHead();
    }

}
