namespace TalviMex.Manager
{
    /// <summary>
    /// The account of a session profile, made by SessionsManager.CreateAccount.
    /// </summary>
    public interface IAccountManager
    {
    }
}
