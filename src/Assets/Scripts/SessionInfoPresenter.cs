/*
 * Fills the session details panel from a SessionDescriptor and copies its override toggles into
 * the scene's GeneralManager. OnEnable caches child elements by name, so it must run before
 * SetInfo. SetInfo resets every toggle, and each toggle handler pushes the toggle states to
 * GeneralManager. The play button picks the loader by whether the session is a stand-alone scene.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SessionInfoPresenter : MonoBehaviour {
    public HubSceneManager HubScenManager;

    private GameObject deleteButton;
    private TextMeshProUGUI titleText;
    private TextMeshProUGUI descriptionText;
    private Image iconImage;

    private GameObject toggleOverrideGameObject;
    private GameObject toggleLoopGameObject;
    private GameObject toggleNoMenuGameObject;

    private VrUGuiToggle toggleOverride;
    private VrUGuiToggle toggleLoop;
    private VrUGuiToggle toggleNoMenu;

    private string filename;
    private bool isStandAloneScene;

    private SessionContainer.SessionDescriptor session;

    public void OnEnable()
    {
        // Transform.Find returns null for a missing name, so each named child, including
        // CustomSettings and its three toggle rows, must exist.
        titleText = transform.Find("Title").GetComponent<TextMeshProUGUI>();
        descriptionText = transform.Find("Description").GetComponent<TextMeshProUGUI>();
        iconImage = transform.Find("Image").GetComponent<Image>();
        deleteButton = transform.Find("Delete Button").gameObject;

        var customSettingsTransform = transform.Find("CustomSettings");

        toggleOverrideGameObject = customSettingsTransform.Find("Toggle_Override").gameObject;
        toggleLoopGameObject = customSettingsTransform.Find("Toggle_Loop").gameObject;
        toggleNoMenuGameObject = customSettingsTransform.Find("Toggle_NoMenu").gameObject;

        // The true argument finds toggles even while their rows are inactive.
        toggleOverride = toggleOverrideGameObject.GetComponentInChildren<VrUGuiToggle>(true);
        toggleLoop = toggleLoopGameObject.GetComponentInChildren<VrUGuiToggle>(true);
        toggleNoMenu = toggleNoMenuGameObject.GetComponentInChildren<VrUGuiToggle>(true);
    }

    public void SetInfo(SessionContainer.SessionDescriptor info)
    {
        titleText.text = info.Title;
        descriptionText.text = info.Description;
        iconImage.sprite = info.Icon;

        filename = info.filename;
        isStandAloneScene = info.isStandAloneScene;
        // Stand-alone scenes offer neither deletion nor override settings.
        deleteButton.SetActive(!isStandAloneScene);

        toggleOverride.IsOn = false;
        toggleLoop.IsOn = false;
        toggleNoMenu.IsOn = false;

        toggleOverrideGameObject.SetActive(!isStandAloneScene);
        // The loop and no-menu rows stay hidden until the override toggle is turned on.
        toggleLoopGameObject.SetActive(false);
        toggleNoMenuGameObject.SetActive(false);

        UpdateOverrideSettingsInGeneralManager();

        session = info;
    }

    public void OnPlayButton()
    {
        // Stand-alone sessions go to LoadSession and all others to LoadPlayer, both with the
        // stored filename.
        if (isStandAloneScene)
        {
            HubScenManager.LoadSession(filename);
        }
        else
        {
            HubScenManager.LoadPlayer(filename);
        }
    }

    public void OnDeleteButton(SessionDeleteInfoPresenter sdip)
    {
        sdip.SetInfo(session);
    }

    public void UpdateOverrideToggle() {
        bool overrideIsOn = toggleOverride.IsOn;

        // Hiding the loop and no-menu rows does not reset them, so their last states are still
        // forwarded while overrideIsSet is false.
        toggleLoopGameObject.SetActive(overrideIsOn);
        toggleNoMenuGameObject.SetActive(overrideIsOn);

        UpdateOverrideSettingsInGeneralManager();
    }

    private void UpdateOverrideSettingsInGeneralManager() {
        // Looks up the GeneralManager on every call instead of caching it.
        var generalManager = FindObjectOfType<GeneralManager>();
        generalManager.overrideIsSet = toggleOverride.IsOn;
        generalManager.overrideNoMenu = toggleNoMenu.IsOn;
        generalManager.overrideShouldLoop = toggleLoop.IsOn;
    }

    public void UpdateNoMenuToggle() {
        UpdateOverrideSettingsInGeneralManager();
    }

    public void UpdateLoopToggle() {
        UpdateOverrideSettingsInGeneralManager();
    }
}
