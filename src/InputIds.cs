/*
 * Input action ids under the names that menus and tests use, each mapped to the Rewired action of
 * RewiredConsts.Action that does the same job.
 */
using RewiredConsts;

public static class RewiredActions
{
    public const int LocalJoinPauseMenu = Action.Pause;
    public const int UiBack = Action.MenuBack;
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
