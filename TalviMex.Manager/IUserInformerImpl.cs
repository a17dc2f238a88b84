using System;

namespace TalviMex.Manager
{
    /// <summary>
    /// How a program shows alerts and links to its user: dialogs and a browser on the desktop, the
    /// console in silent mode.
    /// </summary>
    public interface IUserInformerImpl
    {
        void DoShowAlert(IRuntimeSessionProfile sessionProfile, string message, AlertLevel level);

        void DoNavigateTo(IRuntimeSessionProfile sessionProfile, Uri url);
    }
}
