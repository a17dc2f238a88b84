/*
 * Event data for a loaded plug-in: the base user flag and metadata, plus its assembly information
 * and the loading time as a TimeSpan.
 */
using System;

namespace TalviMex.Manager
{
    public class PluginLoadedEventArgs : PluginEventArgs
    {
        /// <summary>
        /// Title and version of the loaded plug-in.
        /// </summary>
        public AssemblyInfo Info { get; }

        public TimeSpan ElapsedTime { get; }

        public PluginLoadedEventArgs(bool isUser, PluginMeta meta, AssemblyInfo info, TimeSpan elapsedTime)
            : base(isUser, meta)
        {
            Info = info;
            ElapsedTime = elapsedTime;
        }
    }
}
