using System;

namespace TalviMex.Manager
{
    /// <summary>
    /// What is known of a plug-in before it loads: its file or class name and its version.
    /// </summary>
    public class PluginMeta
    {
        public string FileNameWithoutExtension { get; }

        public Version Version { get; }

        public PluginMeta(string fileNameWithoutExtension, Version version)
        {
            FileNameWithoutExtension = fileNameWithoutExtension;
            Version = version;
        }
    }
}
