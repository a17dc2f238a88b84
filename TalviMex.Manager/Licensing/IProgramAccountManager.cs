namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// Signs the account of a session in and out on the working server. Each operation ends with
    /// StatusChanged, after Status, the licence and Connection are updated.
    /// </summary>
    public interface IProgramAccountManager : IRuntimeAccount
    {
        event AccountStatusChangedEventHandler StatusChanged;

        RuntimeLicense RuntimeLicense { get; }

        /// <summary>
        /// The outcome of the last request to the server.
        /// </summary>
        ServerConnection Connection { get; }

        /// <summary>
        /// Signs in again with the saved credentials.
        /// </summary>
        void Refresh();

        /// <summary>
        /// Signs in anonymously.
        /// </summary>
        void SignIn();

        void SignIn(string user, string password);

        /// <summary>
        /// Keeps the login, name and credentials of the signed-in user in the session.
        /// </summary>
        void Save();

        /// <summary>
        /// Ends the user session: the account is signed out and has no licence.
        /// </summary>
        void Dismiss();
    }
}
