using UnityEngine;

public class HubMenuManager : MonoBehaviour
{
    [SerializeField]
    GameObject MainMenuRoot;

    [SerializeField]
    GameObject HealthInfoMenuRoot;

    void Start ()
    {
        // Every child whose name contains "MenuRoot" is hidden first, so only the root chosen
        // below ends up active.
        DisableAllChildMenuRoots();

        // check if we need to show an important warning
        GeneralManager generalManager = FindObjectOfType<GeneralManager>();

        // The warning shows at most once per session and only while the preference is above zero.
        // The preference defaults to 1, so it shows when nothing has been saved yet.
        if (!generalManager.HasShownWarningThisSession && PlayerPrefs.GetInt(SettingsUiManager.startWithWarningPrefString, 1) > 0)
        {
            ShowHealthWarning();
        }
        else
        {
            ShowMainMenu();
        }

        // Make sure controllers are active.
        TorradorVrManager vrManager = FindObjectOfType<TorradorVrManager>();
        vrManager.ShowControllers(true);

        // re-enable the staredown object if it exists
        Staredown staredown = FindObjectOfType<Staredown>();
        if (staredown != null)
        {
            staredown.gameObject.SetActive(true);
        }
    }

    void ShowMainMenu()
    {
        MainMenuRoot.SetActive(true);
    }

    void ShowHealthWarning()
    {
        HealthInfoMenuRoot.SetActive(true);
    }

    void DisableAllChildMenuRoots()
    {
        Transform self = transform;

        // enumerate all child menus
        int menuChildCount = self.childCount;

        for (int i = 0; i < menuChildCount; ++i)
        {
            Transform child = self.GetChild(i);

            // Matching is by name substring. A child menu without "MenuRoot" in its name keeps its
            // current state.
            if (child.name.Contains("MenuRoot"))
            {
                // disable the root object of this menu
                child.gameObject.SetActive(false);
            }
        }
    }
}
