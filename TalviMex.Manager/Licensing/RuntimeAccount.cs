using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using TalviMex.Manager.Licensing.Verification;
using TalviMex.Manager.Logging;
using TalviMex.Manager.Network;

namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// The account of a program's session. Signing in asks the working server for the licence of
    /// this installation (GET /api/license?installation=ID, with the credentials in the
    /// Authorization header) and takes it only if its evidence verifies against the built-in key.
    /// The verified contents also give the user's name (account:name) and the credentials to sign
    /// in again (account:token). A refusal leaves the account signed out, with the status in
    /// Connection; a server that cannot be reached leaves it disconnected.
    /// </summary>
    public class RuntimeAccount : IProgramAccountManager, IAccountManager
    {
        private static readonly ILogger log = new Logger(typeof(RuntimeAccount).FullName);

        private readonly RuntimeSessionProfile profile;
        private string signedInLogin;
        private string signedInName;
        private string signedInToken;

        public event AccountStatusChangedEventHandler StatusChanged;

        public AuthStatus Status { get; private set; } = AuthStatus.SignedOut;

        /// <summary>
        /// The signed-in user's name, otherwise the name saved in the session.
        /// </summary>
        public string DisplayName => HasStatusFlag(AuthStatus.SignedIn) ? signedInName : profile.AuthName;

        public ILicense License => RuntimeLicense;

        public RuntimeLicense RuntimeLicense { get; private set; } = RuntimeLicense.NotActivated;

        public ServerConnection Connection { get; } = new ServerConnection();

        internal RuntimeAccount(RuntimeSessionProfile profile)
        {
            this.profile = profile;
        }

        public bool HasStatusFlag(AuthStatus status)
        {
            return (Status & status) == status;
        }

        /// <summary>
        /// Without saved credentials this signs in anonymously.
        /// </summary>
        public void Refresh()
        {
            SignInWith(string.IsNullOrEmpty(profile.AuthToken) ? null : "Bearer " + profile.AuthToken, profile.AuthLogin);
        }

        public void SignIn()
        {
            SignInWith(null, string.Empty);
        }

        public void SignIn(string user, string password)
        {
            SignInWith("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password)), user);
        }

        private void SignInWith(string authorization, string login)
        {
            string url = profile.WorkingServerUrl + "/api/license?installation="
                + profile.RuntimeAppEnv.TrustedSettings.InstanceId.ToString("D");
            using (var body = new MemoryStream())
            {
                HttpStatusCode status = ApiClient.Get(url, body, authorization, "application/xml", null, 10000, null);
                Connection.LastStatus = status;
                if (status == HttpStatusCode.OK)
                {
                    body.Position = 0;
                    ReadLicense(body);
                    signedInLogin = login;
                    Status = AuthStatus.SignedIn;
                }
                else
                {
                    RuntimeLicense = RuntimeLicense.NotActivated;
                    // ApiClient gives InternalServerError when no answer came at all.
                    Status = (int)status >= 500 ? AuthStatus.Disconnected : AuthStatus.SilentSignInRequired;
                }
            }
            StatusChanged?.Invoke(this);
        }

        /// <summary>
        /// Evidence that cannot be read is WrongFormat; evidence that does not verify gives its
        /// verification error and nothing of its contents.
        /// </summary>
        private void ReadLicense(Stream body)
        {
            signedInName = string.Empty;
            signedInToken = string.Empty;
            try
            {
                Evidence evidence;
                using (XmlReader reader = XmlReader.Create(body))
                {
                    evidence = new Evidence(reader);
                }
                LicensingError error = evidence.VerifyClient(EvidenceValidationSettings.PublicKeyBytes, true, log);
                if (error != LicensingError.None)
                {
                    RuntimeLicense = new RuntimeLicense(error);
                    return;
                }
                RuntimeLicense = new RuntimeLicense(evidence.Contents, DateTime.UtcNow);
                signedInName = evidence.Contents.GetClaimString("account:name", string.Empty);
                signedInToken = evidence.Contents.GetClaimString("account:token", string.Empty);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                RuntimeLicense = new RuntimeLicense(LicensingError.WrongFormat);
            }
        }

        public void Save()
        {
            profile.AuthLogin = signedInLogin;
            profile.AuthName = signedInName;
            profile.AuthToken = signedInToken;
        }

        public void Dismiss()
        {
            Status = AuthStatus.SignedOut;
            RuntimeLicense = RuntimeLicense.NotActivated;
            StatusChanged?.Invoke(this);
        }
    }
}
