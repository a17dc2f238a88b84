using System;
using System.Globalization;
using System.IO;

namespace TalviMex.Manager
{
    /// <summary>
    /// A desktop program: one session of the desktop sessions manager, with the program's
    /// plug-ins and its account.
    /// </summary>
    internal sealed class ProgramAppEnvironment : IProgramAppEnvironment
    {
        private readonly ProgramPlugins plugins;

        /// <summary>
        /// Each environment has a session of its own in the sessions manager.
        /// </summary>
        private readonly string sessionId = Guid.NewGuid().ToString();

        public ProgramAppInfo AppInfo { get; }

        public string ApplicationPath { get; }

        /// <summary>
        /// The extensions folder under the user's settings folder.
        /// </summary>
        public string ExtensionsDirectory => Path.Combine(GlobalProfile.SettingsDirectory, "extensions");

        public PluginLoadEvents PluginLoadEvents { get; } = new PluginLoadEvents();

        public ITrustedSettings TrustedSettings => GlobalProfile.TrustedSettings;

        /// <summary>
        /// Shows this program's alerts and links.
        /// </summary>
        public IUserInformerImpl UserInformer { get; }

        internal ProgramAppEnvironment(ProgramAppInfo appInfo, string applicationPath,
            Func<IProgramAppEnvironment, IUserInformerImpl> userInformerFactory)
        {
            AppInfo = appInfo;
            ApplicationPath = applicationPath;
            plugins = new ProgramPlugins(this);
            UserInformer = userInformerFactory(this);
        }

        /// <summary>
        /// Makes this environment's session in the current culture, with the options saved by an
        /// earlier run, then loads the plug-ins. If loading throws, the session is disposed. The
        /// desktop sessions manager is created once per process: a second one would find every
        /// language already installed and load none.
        /// </summary>
        public RuntimeSessionProfile Initialize(PluginLoadBehavior behavior)
        {
            if (SessionsManager.Current == null)
                DesktopSessionsManager.Create();
            var profile = (RuntimeSessionProfile)SessionsManager.Current.FetchProfile(sessionId,
                new RuntimeSessionOptions(CultureInfo.CurrentCulture, this));
            try
            {
                RuntimeSessionOptions.Load(profile);
                plugins.Load(behavior);
            }
            catch
            {
                profile.Dispose();
                throw;
            }
            return profile;
        }

        public RuntimeSessionProfile Downcast(IRuntimeSessionProfile sessionProfile)
        {
            return (RuntimeSessionProfile)sessionProfile;
        }

        public void Dispose()
        {
            plugins.Unload();
        }
    }
}
