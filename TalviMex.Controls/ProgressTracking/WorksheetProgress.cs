/*
 * Holds a snapshot of a worksheet's progress that is set once in the constructor and cannot change
 * afterwards.
 */
namespace TalviMex.Controls.ProgressTracking
{
    /// <summary>
    /// The worksheet's status and the region being worked on, counted from 1.
    /// </summary>
    public class WorksheetProgress
    {
        public DocumentStatusValue Status { get; }
        public string Message { get; }
        public int Current { get; }
        public int Count { get; }

        public WorksheetProgress(DocumentStatusValue status, string message, int current, int count)
        {
            Status = status;
            Message = message;
            Current = current;
            Count = count;
        }

        public override string ToString()
        {
            // Status is formatted by its own ToString, so status S, message "Solving", 2 and 5
            // give "S: Solving (2 of 5)".
            return string.Format("{0}: {1} ({2} of {3})", Status, Message, Current, Count);
        }
    }
}
