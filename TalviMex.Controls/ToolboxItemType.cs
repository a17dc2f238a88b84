/*
 * Four toolbox item kinds, each name prefixed Right, numbered 0 to 3.
 */
namespace TalviMex.Controls
{
    public enum ToolboxItemType {
        RightMode,
        RightItem,
        RightFunc,
        RightUnit
    }
}
