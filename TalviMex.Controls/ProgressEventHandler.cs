/*
 * Progress handler signature: region, message, current and total counts, and a Stopwatch.
 */
using System.Diagnostics;

namespace TalviMex.Controls
{
    public delegate void ProgressEventHandler(RegionBase region, string message, int current, int count, Stopwatch watch);
}
