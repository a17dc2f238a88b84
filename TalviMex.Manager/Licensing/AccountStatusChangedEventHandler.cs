namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// Raised when an account operation has ended, whatever its outcome.
    /// </summary>
    public delegate void AccountStatusChangedEventHandler(IProgramAccountManager sender);
}
