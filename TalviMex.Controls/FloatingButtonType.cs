/*
 * Kinds of floating button: menu, toolboxes, left side and right side.
 */
namespace TalviMex.Controls
{
    public enum FloatingButtonType {
        Menu,
        Toolboxes,
        LeftSide,
        RightSide
    }
}
