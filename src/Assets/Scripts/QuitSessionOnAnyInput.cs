/*
 * Transitions to the hub scene on any key press, or on a Cardboard magnet trigger when this object
 * has a CardboardMagnetSensor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class QuitSessionOnAnyInput : MonoBehaviour {
    void Start () {
        var magnetSensor = GetComponent<CardboardMagnetSensor>();
        if (magnetSensor != null) {
            CardboardMagnetSensor.OnCardboardTrigger += OnCardBoardTrigger;
        }
    }

    void OnDestroy() {
        // Removing a C# event handler that was never added has no effect, so this always runs.
        CardboardMagnetSensor.OnCardboardTrigger -= OnCardBoardTrigger;
    }

    private void OnCardBoardTrigger() {
        QuitSession();
    }

    // Update is called once per frame
	void Update () {
		if(Input.anyKeyDown) {
            QuitSession();
        }
    }

    void QuitSession() {
        TorradorSceneManager.GetInstance().TransitionTo("hub");
    }
}
