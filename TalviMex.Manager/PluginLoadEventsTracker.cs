/*
 * Subscribes its virtual handlers to a PluginLoadEvents source in the constructor and removes the
 * same handlers in Dispose. A subclass can therefore wrap plug-in loading in a using block and see
 * only the events raised meanwhile. Because the handlers are virtual, the events reach the
 * subclass's overrides.
 */
using System;

namespace TalviMex.Manager
{
    /// <summary>
    /// Listens to plug-in load events from construction until Dispose. A subclass overrides the
    /// handlers it needs; the others do nothing.
    /// </summary>
    public abstract class PluginLoadEventsTracker : IDisposable
    {
        private readonly PluginLoadEvents events;
        /// <summary>
        /// Stored so that Dispose removes the assembly-resolve handler only when the constructor
        /// added it.
        /// </summary>
        private readonly bool trackAssemblyResolve;

        /// <summary>
        /// With trackAssemblyResolve false, OnPluginAssemblyResolved is not called.
        /// </summary>
        protected PluginLoadEventsTracker(PluginLoadEvents events, bool trackAssemblyResolve)
        {
            this.events = events;
            this.trackAssemblyResolve = trackAssemblyResolve;
            // Subscription happens in the base constructor, before any subclass constructor body
            // runs. An event raised in that window would reach an override whose fields are not
            // yet set.
            events.PluginLoaded += OnPluginLoaded;
            events.PluginVersionMismatch += OnPluginVersionMismatch;
            events.PluginLoadFailed += OnPluginLoadFailed;
            events.PluginSkipped += OnPluginSkipped;
            events.AllPluginsLoaded += OnAllPluginsLoaded;
            if (trackAssemblyResolve)
                events.AssemblyResolved += OnPluginAssemblyResolved;
        }

        protected virtual void OnPluginLoaded(object sender, PluginLoadedEventArgs e)
        {
        }

        protected virtual void OnPluginVersionMismatch(object sender, PluginVersionMismatchEventArgs e)
        {
        }

        protected virtual void OnPluginLoadFailed(object sender, PluginLoadFailedEventArgs e)
        {
        }

        protected virtual void OnPluginSkipped(object sender, PluginEventArgs e)
        {
        }

        protected virtual void OnAllPluginsLoaded(object sender, AllPluginsLoadedEventArgs e)
        {
        }

        protected virtual void OnPluginAssemblyResolved(object sender, AssemblyResolvedEventArgs e)
        {
        }

        public void Dispose()
        {
            // Each removal matches an addition in the constructor. Dispose is not virtual, so a
            // subclass cannot add its own cleanup here.
            events.PluginLoaded -= OnPluginLoaded;
            events.PluginVersionMismatch -= OnPluginVersionMismatch;
            events.PluginLoadFailed -= OnPluginLoadFailed;
            events.PluginSkipped -= OnPluginSkipped;
            events.AllPluginsLoaded -= OnAllPluginsLoaded;
            if (trackAssemblyResolve)
                events.AssemblyResolved -= OnPluginAssemblyResolved;
        }
    }
}
