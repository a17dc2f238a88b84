using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace TalviMex.Manager
{
    /// <summary>
    /// Options of a program's session: FetchProfile makes a RuntimeSessionProfile for them. The
    /// account settings of a session (server, login, name, token) are kept between runs in a file
    /// of the settings folder.
    /// </summary>
    public class RuntimeSessionOptions : SessionOptions
    {
        private const string FileName = "session.options";

        private readonly IRuntimeAppEnv appEnv;

        public RuntimeSessionOptions(CultureInfo cultureInfo, IRuntimeAppEnv appEnv) : base(cultureInfo)
        {
            this.appEnv = appEnv;
        }

        /// <summary>
        /// The profile makes its own account, so the manager's account factory is not used.
        /// </summary>
        internal override SessionProfile NewProfile(SessionsManager manager, SessionProfile.CreateAccount createAccount)
        {
            return new RuntimeSessionProfile(manager, appEnv);
        }

        private static string FilePath => Path.Combine(GlobalProfile.SettingsDirectory, FileName);

        /// <summary>
        /// Writes the session's account settings, one name=value a line.
        /// </summary>
        public static void Save(IRuntimeSessionProfile sessionProfile)
        {
            var profile = (SessionProfile)sessionProfile;
            File.WriteAllLines(FilePath, new[]
            {
                "WorkingServerUrl=" + profile.WorkingServerUrl,
                "AuthLogin=" + profile.AuthLogin,
                "AuthName=" + profile.AuthName,
                "AuthToken=" + profile.AuthToken,
            });
        }

        /// <summary>
        /// Gives the session the account settings last saved; without a saved file it keeps its
        /// own.
        /// </summary>
        internal static void Load(SessionProfile profile)
        {
            if (!File.Exists(FilePath))
                return;
            var values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(FilePath))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                    values[line.Substring(0, i)] = line.Substring(i + 1);
            }
            string value;
            if (values.TryGetValue("WorkingServerUrl", out value) && value.Length > 0)
                profile.WorkingServerUrl = value;
            if (values.TryGetValue("AuthLogin", out value))
                profile.AuthLogin = value;
            if (values.TryGetValue("AuthName", out value))
                profile.AuthName = value;
            if (values.TryGetValue("AuthToken", out value))
                profile.AuthToken = value;
        }
    }
}
