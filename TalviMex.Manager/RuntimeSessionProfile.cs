using TalviMex.Manager.Licensing;

namespace TalviMex.Manager
{
    /// <summary>
    /// The session profile of a program started by AppStartup; its account signs in to the
    /// working server and holds the licence.
    /// </summary>
    public class RuntimeSessionProfile : SessionProfile, IRuntimeSessionProfile
    {
        private RuntimeAccount runtimeAccount;

        /// <summary>
        /// The base constructor asks for the account before this constructor's body runs.
        /// </summary>
        internal RuntimeSessionProfile(SessionsManager manager, IRuntimeAppEnv appEnv)
            : base(manager, profile => ((RuntimeSessionProfile)profile).CreateRuntimeAccount())
        {
            RuntimeAppEnv = appEnv;
        }

        private IAccountManager CreateRuntimeAccount()
        {
            return runtimeAccount = new RuntimeAccount(this);
        }

        public IRuntimeAccount Account => runtimeAccount;

        public RuntimeAccount RuntimeAccount => runtimeAccount;

        /// <summary>
        /// The account, with the operations that sign in and out.
        /// </summary>
        public IProgramAccountManager AccountManager => runtimeAccount;

        public LicenseFormatter LicenseFormatter { get; } = new LicenseFormatter();

        public IRuntimeAppEnv RuntimeAppEnv { get; }
    }
}
