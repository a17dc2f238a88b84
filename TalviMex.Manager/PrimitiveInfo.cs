/*
 * Pairs a PluginInfo with a TermInfo, both set by the constructor and replaceable later through
 * public setters.
 */
namespace TalviMex.Manager
{
    public class PrimitiveInfo
    {
        public PrimitiveInfo(PluginInfo pInfo, TermInfo tInfo)
        {
            this.pInfo = pInfo;
            this.tInfo = tInfo;
        }

        public PluginInfo pInfo
        {
            get;
            set;
        }

        public TermInfo tInfo
        {
            get;
            set;
        }
    }
}
