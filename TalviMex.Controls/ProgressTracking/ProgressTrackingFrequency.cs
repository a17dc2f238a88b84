using System.Diagnostics;

namespace TalviMex.Controls.ProgressTracking
{
    /// <summary>
    /// How often a tracker reports: every time, or at most once per interval.
    /// </summary>
    public class ProgressTrackingFrequency
    {
        private readonly long intervalMs;
        private Stopwatch watch;

        private ProgressTrackingFrequency(long intervalMs)
        {
            this.intervalMs = intervalMs;
        }

        public static ProgressTrackingFrequency Always()
        {
            return new ProgressTrackingFrequency(0);
        }

        /// <summary>
        /// The first progress is reported, then one at most every quarter of a second.
        /// </summary>
        public static ProgressTrackingFrequency ByStopwatch()
        {
            return new ProgressTrackingFrequency(250);
        }

        internal bool IsDue()
        {
            if (intervalMs == 0)
                return true;
            if (watch != null && watch.ElapsedMilliseconds < intervalMs)
                return false;
            watch = Stopwatch.StartNew();
            return true;
        }
    }
}
