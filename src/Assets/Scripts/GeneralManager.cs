using UnityEngine;

/// <summary>
/// lives in the persistent main scene: carries the choices of the hub over to the session scenes
/// </summary>
public class GeneralManager : MonoBehaviour
{
    public bool overrideIsSet;
    public bool overrideNoMenu;
    public bool overrideShouldLoop;

    public bool HasShownWarningThisSession;

    public string HubSceneName = "hub";
}
