using System;

namespace TalviMex.Manager
{
    /// <summary>
    /// Events of a plug-in load: one per plug-in (loaded, misversioned, failed or skipped), one
    /// for each assembly looked up on a plug-in's behalf, then AllPluginsLoaded.
    /// </summary>
    public class PluginLoadEvents
    {
        public event EventHandler<PluginLoadedEventArgs> PluginLoaded;
        public event EventHandler<PluginVersionMismatchEventArgs> PluginVersionMismatch;
        public event EventHandler<PluginLoadFailedEventArgs> PluginLoadFailed;
        public event EventHandler<PluginEventArgs> PluginSkipped;
        public event EventHandler<AllPluginsLoadedEventArgs> AllPluginsLoaded;
        public event EventHandler<AssemblyResolvedEventArgs> AssemblyResolved;

        internal void RaisePluginLoaded(PluginLoadedEventArgs e)
        {
            PluginLoaded?.Invoke(this, e);
        }

        internal void RaisePluginLoadFailed(PluginLoadFailedEventArgs e)
        {
            PluginLoadFailed?.Invoke(this, e);
        }

        internal void RaisePluginSkipped(PluginEventArgs e)
        {
            PluginSkipped?.Invoke(this, e);
        }

        internal void RaiseAllPluginsLoaded(AllPluginsLoadedEventArgs e)
        {
            AllPluginsLoaded?.Invoke(this, e);
        }

        internal void RaiseAssemblyResolved(AssemblyResolvedEventArgs e)
        {
            AssemblyResolved?.Invoke(this, e);
        }
    }
}
