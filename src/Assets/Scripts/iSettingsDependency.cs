/// <summary>
/// Declares one method, ReloadPlayerSettings, which takes no arguments and returns nothing.
/// </summary>
public interface iSettingsDependency
{
    void ReloadPlayerSettings();
}
