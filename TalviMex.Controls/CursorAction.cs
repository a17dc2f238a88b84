/*
 * Cursor interaction states: none, dragging, rectangle selection or plain selection.
 */
namespace TalviMex.Controls
{
    public enum CursorAction {
        None,
        Dragging,
        SelectionRectangle,
        Selection
    }
}
