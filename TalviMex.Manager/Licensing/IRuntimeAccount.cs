namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// The account of a session: its sign-in state, the user's name and the licence.
    /// </summary>
    public interface IRuntimeAccount
    {
        AuthStatus Status { get; }

        /// <summary>
        /// True when Status has every flag of status.
        /// </summary>
        bool HasStatusFlag(AuthStatus status);

        string DisplayName { get; }

        ILicense License { get; }
    }
}
