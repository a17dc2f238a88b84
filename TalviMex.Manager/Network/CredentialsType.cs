/*
 * Four credential kinds; None is implicitly zero and so the default.
 */
namespace TalviMex.Manager.Network
{
    public enum CredentialsType
    {
        None,
        Basic,
        WindowsDefault,
        WindowsManual,
    }
}
