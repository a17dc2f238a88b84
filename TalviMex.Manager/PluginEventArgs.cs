using System;

namespace TalviMex.Manager
{
    /// <summary>
    /// One plug-in of a load. IsUser is true for a plug-in from the extensions folder and false
    /// for one built into the program.
    /// </summary>
    public class PluginEventArgs : EventArgs
    {
        public bool IsUser { get; }

        public PluginMeta Meta { get; }

        public PluginEventArgs(bool isUser, PluginMeta meta)
        {
            IsUser = isUser;
            Meta = meta;
        }
    }
}
