using System;

namespace TalviMex.Manager
{
    /// <summary>
    /// How a program loads its plug-ins. None, the default, loads every plug-in.
    /// </summary>
    [Flags]
    public enum PluginLoadBehavior
    {
        None = 0,
        /// <summary>
        /// Plug-ins are loaded one by one, which the loader always does.
        /// </summary>
        Quick = 1,
        /// <summary>
        /// Only the plug-ins built into the program are loaded; those in the extensions folder
        /// are skipped.
        /// </summary>
        Standard = 2,
    }
}
