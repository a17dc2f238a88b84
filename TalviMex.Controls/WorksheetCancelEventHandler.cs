/*
 * Handler signature whose out parameter must be assigned, letting handlers cancel a worksheet
 * action.
 */
namespace TalviMex.Controls
{
    public delegate void WorksheetCancelEventHandler(Worksheet sender, out bool cancel);
}
