/*
 * Handler signature receiving a worksheet and a success flag.
 */
namespace TalviMex.Controls
{
    public delegate void IOActionCompletedEventHandler(Worksheet sheet, bool success);
}
