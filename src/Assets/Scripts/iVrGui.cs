/// <summary>
/// Program.Click only clicks objects that carry this interface, which covers activation, gaze enter
/// and leave, and a check for gaze activation.
/// </summary>
public interface iVrGui
{
    void Activate();
    void OnGazeEnter();
    void OnGazeLeft();
    bool IsGazeActivatable();
}
