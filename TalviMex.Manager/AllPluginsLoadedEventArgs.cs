using System;

namespace TalviMex.Manager
{
    /// <summary>
    /// The counts of a finished load; NumTotal is the sum of the other four.
    /// </summary>
    public class AllPluginsLoadedEventArgs : EventArgs
    {
        public int NumLoaded { get; }
        public int NumFailed { get; }
        public int NumSkipped { get; }
        public int NumMisversioned { get; }
        public int NumTotal => NumLoaded + NumFailed + NumSkipped + NumMisversioned;
        public TimeSpan ElapsedTime { get; }

        public AllPluginsLoadedEventArgs(int numLoaded, int numFailed, int numSkipped, int numMisversioned, TimeSpan elapsedTime)
        {
            NumLoaded = numLoaded;
            NumFailed = numFailed;
            NumSkipped = numSkipped;
            NumMisversioned = numMisversioned;
            ElapsedTime = elapsedTime;
        }
    }
}
