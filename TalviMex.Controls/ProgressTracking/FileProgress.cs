/*
 * Holds a fixed pair of counts, handled files and all files, and formats them as a sentence: 3 and
 * 10 give "3 of 10 files handled."
 */
namespace TalviMex.Controls.ProgressTracking
{
    /// <summary>
    /// How many of the files are handled.
    /// </summary>
    public class FileProgress
    {
        public int Handled { get; }
        public int Count { get; }

        public FileProgress(int handled, int count)
        {
            Handled = handled;
            Count = count;
        }

        public override string ToString()
        {
            return string.Format("{0} of {1} files handled.", Handled, Count);
        }
    }
}
