using TalviMex.Manager.Licensing;

namespace TalviMex.Manager
{
    /// <summary>
    /// A session of a running program, with its account and licence.
    /// </summary>
    public interface IRuntimeSessionProfile
    {
        /// <summary>
        /// The account as the rest of the program sees it: status, name and licence.
        /// </summary>
        IRuntimeAccount Account { get; }

        /// <summary>
        /// The same account with its full licence.
        /// </summary>
        RuntimeAccount RuntimeAccount { get; }

        string WorkingServerUrl { get; set; }

        string AuthLogin { get; }

        LicenseFormatter LicenseFormatter { get; }

        IRuntimeAppEnv RuntimeAppEnv { get; }
    }
}
