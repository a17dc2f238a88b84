using System;

namespace TalviMex.Manager
{
    /// <summary>
    /// A program started by AppStartup. Disposing it unloads the plug-ins it loaded.
    /// </summary>
    public interface IProgramAppEnvironment : IProgramAppEnv, IDisposable
    {
        ProgramAppInfo AppInfo { get; }

        /// <summary>
        /// Sets up the desktop session and loads the plug-ins, raising PluginLoadEvents for each
        /// plug-in and then once for all.
        /// </summary>
        RuntimeSessionProfile Initialize(PluginLoadBehavior behavior);
    }
}
