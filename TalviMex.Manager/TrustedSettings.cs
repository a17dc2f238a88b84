using System;
using System.IO;
using System.Xml;
using TalviMex.Manager.Licensing;
using TalviMex.Manager.Licensing.Verification;
using TalviMex.Manager.Logging;

namespace TalviMex.Manager
{
    /// <summary>
    /// Settings read from a signed settings file (settings.lic): an evidence whose contents carry
    /// the claim settings:root_server_url. Only an evidence that verifies against the built-in key
    /// gives a root server URL; a missing, unreadable or unverified file gives none.
    /// </summary>
    public class TrustedSettings : ITrustedSettings
    {
        private static readonly ILogger log = new Logger(typeof(TrustedSettings).FullName);

        public String RootServerUrl { get; }

        /// <summary>
        /// The installation id passed in, otherwise a new one for this run.
        /// </summary>
        public Guid InstanceId { get; }

        public TrustedSettings(string licPath, string installationId)
        {
            InstanceId = installationId != null ? new Guid(installationId) : Guid.NewGuid();
            if (!File.Exists(licPath))
            {
                return;
            }
            try
            {
                Evidence evidence;
                using (XmlReader reader = XmlReader.Create(licPath))
                {
                    evidence = new Evidence(reader);
                }
                // As for organizations, an origin part may sign over the contents.
                if (evidence.VerifyClient(EvidenceValidationSettings.PublicKeyBytes, true, log) == LicensingError.None)
                {
                    RootServerUrl = evidence.Contents.GetClaimString("settings:root_server_url", null);
                }
            }
            catch (Exception ex)
            {
                // A malformed file or claim, or a bad key blob, leaves the settings empty.
                log.Error(ex);
            }
        }
    }
}
