/*
 * Event data for a failed plug-in load: the base user flag and metadata, plus the failing
 * component's information.
 */
namespace TalviMex.Manager
{
    public class PluginLoadFailedEventArgs : PluginEventArgs
    {
        public ComponentInfo ComponentInfo { get; }

        public PluginLoadFailedEventArgs(bool isUser, PluginMeta meta, ComponentInfo componentInfo)
            : base(isUser, meta)
        {
            ComponentInfo = componentInfo;
        }
    }
}
