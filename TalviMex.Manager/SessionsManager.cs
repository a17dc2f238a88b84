using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TalviMex.Drawing;
using TalviMex.Manager.Logging;

namespace TalviMex.Manager
{
    public abstract partial class SessionsManager
    {

        private static readonly ILogger log = new Logger("TalviMex.Manager.SessionsManager");

        #region protected

        protected abstract List<String> GetFilesByType(String type, String extension, FileOrigins fileOrigins);

        /// <summary>
        /// Should return a stream to a builtin or custom resource (defered to implementation).
        /// The stream should be close by the caller of this method.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public abstract Stream GetFileByName(String fileName);

        /// <summary>
        /// Stores all created profiles according to sessionId.
        /// </summary>
        private Dictionary<String, SessionProfile> sessions = new Dictionary<string, SessionProfile>();

        /// <summary>
        /// Lock object when creating and fetching profiles.
        /// </summary>
        private readonly object lockObj = new object();

        /// <summary>
        /// Used for the static factory method of the Profile class. Sets the current gloabl user profile for use by static methods sliding the extension 
        /// of the underlying structures by a global user profile.
        /// </summary>
        internal SessionProfile CompatibilityProfile
        {
            // Set-only; MakeGlobal on any profile replaces the stored value.
            set { this.GlobalProfileForCompatibility = value; }
        }

        private SessionProfile GlobalProfileForCompatibility;

        #endregion

        #region factory
        /// <summary>
        /// Set by a derived class; ReloadLanguages and FetchProfile dereference it.
        /// </summary>
        static public SessionsManager Current { get; protected set; }

        protected SessionsManager(ISystemSpecifics specifics)
        {
            Specifics = specifics;
            // used in SessionProfile constructor and LoadLanguage, SessionProfile.LoadLanguage
            GlobalProfile.PaperId = specifics.PaperId;
            // A zero width or height leaves GlobalProfile.PaperSize at its previous value.
            if (specifics.PaperSize.Width != 0 && specifics.PaperSize.Height != 0)
                GlobalProfile.PaperSize = specifics.PaperSize;
            GlobalProfile.Platform = specifics.Platform;
        }

        static public void ReloadLanguages()
        {
            // Languages installed before this call stay, so a reload keeps them.
            List<LanguageInfo> langs = new List<LanguageInfo>(GlobalProfile.AvailableLanguages ?? new LanguageInfo[0]);

            foreach (string file in Current.GetFiles(FileTypes.Languages, FileOrigins.BuiltIn | FileOrigins.Custom))
            {
                try
                {

                    // This check reads AvailableLanguages as it stood before this call, because
                    // the new list replaces it only at the end. Two files with the same name in
                    // one run are therefore both loaded.
                    if (IsLanguageInstalled(Path.GetFileNameWithoutExtension(file)))
                    {
                        continue; // avoid reloading the builtin languages is a custom version is detected.
                    }

                    Guid namingType;
                    using (Stream file1 = Current.GetFileByName(file))
                    {
                        langs.Add(LanguageInfo.LoadLanguage(file1, file, false, out namingType));
                    }
                }
                catch
                {
                    // Any failure, including opening the file, aborts the whole reload with
                    // FatalErrors[0] and drops the original exception. AvailableLanguages then
                    // keeps its previous value.
                    throw new Exception(GlobalProfile.FatalErrors[0]);
                }
            }

            GlobalProfile.AvailableLanguages = langs.ToArray();
        }

        private static bool IsLanguageInstalled(String name)
        {
            // Before the first load, nothing counts as installed.
            if (GlobalProfile.AvailableLanguages == null)
            {
                return false;
            }
            foreach (LanguageInfo item in GlobalProfile.AvailableLanguages)
            {
                if (Path.GetFileNameWithoutExtension(item.FileName).Equals(name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public SessionProfile FetchProfile()
        {
            return FetchProfile(null, null);
        }

        public SessionProfile FetchProfile(SessionOptions options)
        {
            return FetchProfile(null, options);
        }

        public Boolean OpenUrl(Uri url)
        {
            // Only absolute http and https URLs reach the platform; platform errors are logged,
            // not rethrown.
            if (url.IsAbsoluteUri && (url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps))
            {
                try
                {
                    Specifics.OpenUrl(url.ToString());
                } catch (Exception e)
                {
                    log.Error(e);
                }
            }
            return false;
        }

        /// <summary>
        /// Get or create a SessionProfile. When the profile already exists the options will update the existing instance.
        /// </summary>
        /// <param name="sessionId">If this is null a default id will be used.</param>
        /// <param name="options">When called for the first time or identified by the sessionID, the options has to be given to properly initilise this profile.</param>
        public SessionProfile FetchProfile(String sessionId, SessionOptions options)
        {
            // ReloadLanguages must run before any profile is fetched.
            if (GlobalProfile.AvailableLanguages == null)
            {
                throw new Exception("List of Available Languages is not loaded.");
            }

            if (options == null)
            {
                // When no options are given create a empty dummy options. This will make all optional settings pass updating.
                options = new SessionOptions();
            }

            // All calls without an id share one profile.
            if (sessionId == null)
            {
                // When no sesionId is provide, provide a default one.
                sessionId = "Default_Session_Id";
            }

            SessionProfile p;

            // The lock covers only lookup and creation; the Update below runs outside it, on a
            // profile that other callers with the same id also get.
            lock (lockObj)
            {
                if (!sessions.TryGetValue(sessionId, out p))
                {
                    // A profile must be initilised with an Language.
                    if (String.IsNullOrEmpty(options.Lang3Letter))
                    {
                        // Only the first fetch of an id needs a language. It is checked before
                        // construction, so a profile without a language is never stored.
                        throw new Exception("No Language set to load initial Params.");
                    }

                    // The profile is bound to the static Current manager, while the account
                    // factory is this instance's overridable CreateAccount.
                    p = options.NewProfile(Current, CreateAccount);
                    sessions.Add(sessionId, p);
                }
            }

            p.Update(options);
            return p;
        }

        protected virtual IAccountManager CreateAccount(SessionProfile sessionProfile)
        {
            return new EmptyAccount();
        }
        #endregion non-static global profile helper methods

        /// <summary>
        /// Get a list of file paths for retrieving a particular type.
        /// </summary>
        /// <param name="fileType">The type</param>
        /// <param name="fileOrigins">Searches for custom or relativly to the indexPath for builtin files</param>
        public List<String> GetFiles(FileTypes fileType, FileOrigins fileOrigins)
        {
            String extension;
            String type;
            // Examples and snippets share the .sm extension and differ only by folder type. An
            // unknown type passes empty strings to GetFilesByType.
            switch (fileType)
            {
                case FileTypes.Examples:
                    extension = ".sm";
                    type = "examples";
                    break;
                case FileTypes.Snippets:
                    extension = ".sm";
                    type = "snippets";
                    break;
                case FileTypes.Entries:
                    extension = ".xml";
                    type = "entries";
                    break;
                case FileTypes.Presentations:
                    extension = ".prop";
                    type = "representation";
                    break;
                case FileTypes.Languages:
                    extension = ".lang";
                    type = "lang";
                    break;
                default:
                    extension = String.Empty;
                    type = String.Empty;
                    break;
            }

            return GetFilesByType(type, extension, fileOrigins);
        }
    }

}
