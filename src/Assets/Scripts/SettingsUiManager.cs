/*
 * Keeps five VR settings toggles in step with integer PlayerPrefs entries, where 1 means on and 0
 * means off. Start loads each entry into its toggle, using the serialized default when the key is
 * missing. Each Update* handler stores one toggle and then reloads all toggles from the stored
 * values. The gaze handler also tells every Staredown object to reload its settings. The key
 * strings are public and static so other scripts, such as Splashscreen, read the same entries.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsUiManager : MonoBehaviour {
    [SerializeField]
    private bool GazeButtonsDefault;
    [SerializeField]
    private VrUGuiToggle GazeButtonsToggle;
    [SerializeField]
    private VrUGuiToggle BrainSyncVfxToggle;
    [SerializeField]
    private bool BrainSyncVfxDefault = true;
    [SerializeField]
    private VrUGuiToggle BrainSyncSfxToggle;
    [SerializeField]
    private bool BrainSyncSfxDefault = true;
    [SerializeField]
    private VrUGuiToggle StartWithWarningToggle;
    [SerializeField]
    private bool StartWithWarningDefault = true;
    [SerializeField]
    private VrUGuiToggle LockSpiralToHeadToggle;
    [SerializeField]
    private bool LockSpiralToHeadDefault;

    /// <summary>
    /// These keys name the stored entries; changing one leaves previously saved values under the
    /// old key.
    /// </summary>
    public static string gazeButtonsPrefString = "GazeButtons";
    public static string brainSyncVfxPrefString = "BrainSyncVfx";
    public static string brainSyncSfxPrefString = "BrainSyncSfx";
    public static string startWithWarningPrefString = "StartWithWarning";
    public static string lockSpiralToHeadPrefString = "LockSpiralToHead";
    
    public void Start() {
        ReloadToggleStates();
    }

    private void ReloadToggleStates() {
        LoadValueForToggle(GazeButtonsToggle, gazeButtonsPrefString, GazeButtonsDefault);
        LoadValueForToggle(BrainSyncVfxToggle, brainSyncVfxPrefString, BrainSyncVfxDefault);
        LoadValueForToggle(BrainSyncSfxToggle, brainSyncSfxPrefString, BrainSyncSfxDefault);
        LoadValueForToggle(StartWithWarningToggle, startWithWarningPrefString, StartWithWarningDefault);
        LoadValueForToggle(LockSpiralToHeadToggle, lockSpiralToHeadPrefString, LockSpiralToHeadDefault);
    }


    /// <summary>
    /// Writes through PlayerPrefs.SetInt without calling PlayerPrefs.Save, so writing to disk
    /// follows Unity's usual PlayerPrefs timing.
    /// </summary>
    public void SaveAllPrefs() {
        PlayerPrefs.SetInt(gazeButtonsPrefString, GazeButtonsToggle.IsOn ? 1 : 0);
        PlayerPrefs.SetInt(brainSyncVfxPrefString, BrainSyncVfxToggle.IsOn ? 1 : 0);
        PlayerPrefs.SetInt(brainSyncSfxPrefString, BrainSyncSfxToggle.IsOn ? 1 : 0);
        PlayerPrefs.SetInt(startWithWarningPrefString, StartWithWarningToggle.IsOn ? 1 : 0);
        PlayerPrefs.SetInt(lockSpiralToHeadPrefString, LockSpiralToHeadToggle.IsOn ? 1 : 0);
    }

    public void UpdateGazeToggle() {
        PlayerPrefs.SetInt(gazeButtonsPrefString, GazeButtonsToggle.IsOn ? 1 : 0);
        SendSettingsEventToClass<Staredown>();
        // Reloading after the write makes every toggle show what is actually stored.
        ReloadToggleStates();
    }

    public void UpdateBrainSyncVfxToggle()
    {
        PlayerPrefs.SetInt(brainSyncVfxPrefString, BrainSyncVfxToggle.IsOn ? 1 : 0);
        ReloadToggleStates();
    }
    
    public void UpdateBrainSyncSfxToggle()
    {
        PlayerPrefs.SetInt(brainSyncSfxPrefString, BrainSyncSfxToggle.IsOn ? 1 : 0);
        ReloadToggleStates();
    }
    
    public void UpdateStartWithWarningToggle()
    {
        PlayerPrefs.SetInt(startWithWarningPrefString, StartWithWarningToggle.IsOn ? 1 : 0);
        ReloadToggleStates();
    }
    
    public void UpdateLockSpiralToggle()
    {
        PlayerPrefs.SetInt(lockSpiralToHeadPrefString, LockSpiralToHeadToggle.IsOn ? 1 : 0);
        ReloadToggleStates();
    }

    /// <summary>
    /// Each object of type T is cast to iSettingsDependency, so T has to implement that interface.
    /// </summary>
    private void SendSettingsEventToClass<T>() where T : UnityEngine.Object {
        T[] objs = GameObject.FindObjectsOfType<T>();

        foreach (T obj in objs) {
            iSettingsDependency dep = (iSettingsDependency)obj;
            dep.ReloadPlayerSettings();
        }
    }
    
    private void LoadValueForToggle(VrUGuiToggle toggle, string pref, bool defaultOn) {
        int defvalue = defaultOn ? 1 : 0;
        int val = PlayerPrefs.GetInt(pref, defvalue);
        // Any positive stored value counts as on. For example, with no key and defaultOn true,
        // GetInt returns 1 and the toggle turns on.
        toggle.IsOn = (val > 0);
    }
}
