namespace TalviMex.Manager
{
    /// <summary>
    /// A running program: its plug-in load events and its trusted settings.
    /// </summary>
    public interface IRuntimeAppEnv : IAppEnv
    {
        PluginLoadEvents PluginLoadEvents { get; }

        ITrustedSettings TrustedSettings { get; }
    }
}
