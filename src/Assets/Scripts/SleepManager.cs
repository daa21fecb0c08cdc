/*
 * Keeps the screen from sleeping. Start saves Screen.sleepTimeout and sets NeverSleep, and
 * ResetSleepTimeout restores the saved value.
 */
using UnityEngine;

public class SleepManager : MonoBehaviour {
    private int originalSleepTimeout;

	// Use this for initialization
	void Start () {
	    originalSleepTimeout = Screen.sleepTimeout;
        DisableSleepTimeout();
	}
	
	public void ResetSleepTimeout() {
	    Screen.sleepTimeout = originalSleepTimeout;
	}

    public void DisableSleepTimeout() {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
}
