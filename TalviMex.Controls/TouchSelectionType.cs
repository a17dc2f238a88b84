/*
 * Touch selection states: none, move, left or right selector, and moving resize on either side.
 */
namespace TalviMex.Controls
{
    public enum TouchSelectionType {
        None,
        Move,
        LeftSelector,
        RightSelector,
        MovingResizeLeft,
        MovingResizeRight
    }
}
