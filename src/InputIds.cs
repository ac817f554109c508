/*
 * Input action ids under the names that menus, tests and the debug console use, each mapped to the
 * Rewired action of RewiredConsts.Action that does the same job.
 */
using RewiredConsts;

public static class RewiredActions
{
    public const int LocalJoinPauseMenu = Action.Pause;
    public const int UiBack = Action.MenuBack;
    /// <summary>
    /// Scrolls the achievements list down and up.
    /// </summary>
    public const int CELEBRATION = Action.MenuDown;
    public const int SCENE_DIRECTION = Action.MenuUp;
}

public enum InputAction
{
    MenuLeft = Action.MenuLeft,
    MenuRight = Action.MenuRight
}

public static class InputIcons
{
    public const int LeftBumper = Action.MenuLeft;
    public const int RightBumper = Action.MenuRight;
    public const int A_Button = Action.MenuConfirm;
}

public static class InputKeyMappingNames
{
    /// <summary>
    /// Toggles the debug console.
    /// </summary>
    public const int Cancel = Action.ShowDebugConsole;
    public const int Clear = Action.ClearDebugConsole;
}
