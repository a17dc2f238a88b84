/*
 * Handler signature receiving a worksheet and a WorksheetStatus snapshot.
 */
namespace TalviMex.Controls
{
    public delegate void WorksheetStatusChangedEventHandler(Worksheet sender, WorksheetStatus status);
}
