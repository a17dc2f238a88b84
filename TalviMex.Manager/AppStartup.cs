using System;
using System.Reflection;
using TalviMex.Drawing;

namespace TalviMex.Manager
{
    public static class AppStartup
    {
        /// <summary>
        /// Starts a program: names it, sets whether the installation id is made anew for this run
        /// and makes its user informer. A null applicationPath means the folder GlobalProfile
        /// finds. The OS and platform are those GlobalProfile detects and the desktop session
        /// sets. Nothing is loaded until Initialize.
        /// </summary>
        public static IProgramAppEnvironment NewProgramApp(string appNameInternational, string appNameLocal,
            Type appVersionType, Assembly programAssembly, string applicationPath,
            Func<IProgramAppEnvironment, IUserInformerImpl> userInformerFactory,
            OSType os, PlatformType platform, bool randomizeInstallationId)
        {
            GlobalProfile.randomizeInstallationId = randomizeInstallationId;
            var appInfo = new ProgramAppInfo(appNameInternational, appVersionType.Assembly.GetName().Version);
            return new ProgramAppEnvironment(appInfo, applicationPath ?? GlobalProfile.ApplicationPath, userInformerFactory);
        }
    }
}
