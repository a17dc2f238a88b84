namespace TalviMex.Controls.ProgressTracking
{
    /// <summary>
    /// Decides which progress values are worth reporting and keeps the last one reported.
    /// </summary>
    public class ProgressTracker<T>
    {
        private readonly ProgressTrackingFrequency frequency;

        public T ProgressReported { get; private set; }

        public ProgressTracker(ProgressTrackingFrequency frequency)
        {
            this.frequency = frequency;
        }

        /// <summary>
        /// True when the progress is to be reported now; it then becomes ProgressReported.
        /// </summary>
        public bool TrackProgress(T progress)
        {
            if (!frequency.IsDue())
                return false;
            ProgressReported = progress;
            return true;
        }
    }
}
