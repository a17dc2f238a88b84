namespace TalviMex.Manager
{
    /// <summary>
    /// Where a program runs from: its own folder and the user's plug-in folder.
    /// </summary>
    public interface IAppEnv
    {
        /// <summary>
        /// The program folder, with a trailing separator.
        /// </summary>
        string ApplicationPath { get; }

        /// <summary>
        /// The folder of the user's plug-in assemblies, without a trailing separator.
        /// </summary>
        string ExtensionsDirectory { get; }
    }
}
