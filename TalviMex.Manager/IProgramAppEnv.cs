namespace TalviMex.Manager
{
    /// <summary>
    /// The program's side of a running program: it hands out the program's own view of a session
    /// made by this environment.
    /// </summary>
    public interface IProgramAppEnv : IRuntimeAppEnv
    {
        /// <summary>
        /// The session as this program made it; a session of another environment throws
        /// InvalidCastException.
        /// </summary>
        RuntimeSessionProfile Downcast(IRuntimeSessionProfile sessionProfile);
    }
}
