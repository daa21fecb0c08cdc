/*
 * Switches this health info screen between a first-time warning mode and a settings mode, using
 * GeneralManager's per-session flag. In warning mode only the OK button shows, and it stays
 * disabled until a timed Invoke re-enables it after DelayForOkButton seconds; otherwise only the
 * back button shows.
 */
using UnityEngine;

public class HealthInfoRoot : MonoBehaviour
{
    [SerializeField]
    GameObject BackButton;

    [SerializeField]
    GameObject OkButton;

    public float DelayForOkButton = 5.0f;

	void Start ()
    {
        {
            // check if we need to show an important warning
            GeneralManager generalManager = FindObjectOfType<GeneralManager>();

            if (!generalManager.HasShownWarningThisSession)
            {
                SetupScreenForWarningSplash();
            }
            else
            {
                SetupScreenForSettings();
            }
            // Set after the mode is chosen, so only the first visit in a session gets the warning.
            generalManager.HasShownWarningThisSession = true;
        }
	}

    void SetupScreenForSettings()
    {
        BackButton.SetActive(true);
        OkButton.SetActive(false);
    }

    void SetupScreenForWarningSplash()
    {
        BackButton.SetActive(false);
        OkButton.SetActive(true);

        OkButton.GetComponent<VrUGuiButton>().IsDisabled = true;

        // start timer to re-enable the ok button
        Invoke("EnableOkButton", DelayForOkButton);
    }

    void EnableOkButton()
    {
        OkButton.GetComponent<VrUGuiButton>().IsDisabled = false;
    }
}
