using System;

namespace TalviMex.Manager
{
    public class PluginVersionMismatchEventArgs : PluginEventArgs
    {
        /// <summary>
        /// The lowest plug-in version the program supports.
        /// </summary>
        public Version SupportedVersion { get; }

        public PluginVersionMismatchEventArgs(bool isUser, PluginMeta meta, Version supportedVersion)
            : base(isUser, meta)
        {
            SupportedVersion = supportedVersion;
        }
    }
}
