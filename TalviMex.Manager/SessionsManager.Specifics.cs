using TalviMex.Drawing;

namespace TalviMex.Manager
{
    public abstract partial class SessionsManager
    {
        /// <summary>
        /// The platform's services (bitmaps, alerts, links), given by the derived manager.
        /// </summary>
        public ISystemSpecifics Specifics { get; private set; }
    }
}
