using System;

namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// Sign-in state of an account. SignedOut is zero, the state of an account that has no other
    /// flag.
    /// </summary>
    [Flags]
    public enum AuthStatus
    {
        SignedOut = 0,
        SignedIn = 1,
        /// <summary>
        /// The licence comes from an activation file, not from the server.
        /// </summary>
        Offline = 2,
        /// <summary>
        /// The server refused the request; the user has to sign in.
        /// </summary>
        SilentSignInRequired = 4,
        /// <summary>
        /// The server could not be reached.
        /// </summary>
        Disconnected = 8,
    }
}
