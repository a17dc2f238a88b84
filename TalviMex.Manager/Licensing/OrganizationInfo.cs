/*
 * Builds an organization record from parsed evidence by settling an error state and reading
 * branding claims. The constructor either takes an error supplied by the caller or runs
 * Evidence.VerifyClient against the built-in key with origin parts allowed. Whatever that outcome,
 * it then copies the org id and the branding claims from the contents part. Last, and only when
 * Error equals None, it compares that id with the expected one.
 */
using System;
using TalviMex.Manager.Licensing.Verification;
using TalviMex.Manager.Logging;

namespace TalviMex.Manager.Licensing
{
    internal class OrganizationInfo : IOrganizationInfo
    {
        private static readonly ILogger log = new Logger(typeof(OrganizationInfo).FullName);

        private readonly Guid orgId = Guid.NewGuid();
        private readonly string cLegalNameLocal;
        private readonly string cLegalNameIntl;
        private readonly string cNameLocal;
        private readonly string cNameIntl;
        private readonly Uri cWebsiteUrl;
        private readonly string cLogoUrl;
        private readonly string cMenuLogoUrl;

        internal Evidence Evidence { get; }

        public LicensingError Error { get; }

        public Guid Id { get; }

        internal OrganizationInfo(Evidence evidence, Guid? orgId, LicensingError? error = null)
        {
            Evidence = evidence;
            if (error != null)
            {
                Error = error.Value;
            }
            else
            {
                // Passing true lets two-part evidence pass, with the contents key then taken from
                // the origin part instead of the built-in key.
                var licensingError = Evidence.VerifyClient(EvidenceValidationSettings.PublicKeyBytes, true, log);
                if (licensingError != LicensingError.None)
                {
                    Error = licensingError;
                }
            }
            // Branding fields are read even when Error is set, so a failed check still yields
            // names and logos. A missing claim leaves its field null, and a relative or unparsable
            // website address leaves cWebsiteUrl null.
            var contents = evidence.Contents;
            Id = contents.OrgId;
            cNameLocal = EvidenceClaimsUtility.GetClaimString(contents, "branding:org_short_name_local", null);
            cNameIntl = EvidenceClaimsUtility.GetClaimString(contents, "branding:org_short_name_intl", null);
            cLegalNameLocal = EvidenceClaimsUtility.GetClaimString(contents, "branding:org_full_name_local", null);
            cLegalNameIntl = EvidenceClaimsUtility.GetClaimString(contents, "branding:org_full_name_intl", null);
            cWebsiteUrl = EvidenceClaimsUtility.GetClaimUri(contents, "branding:org_web_url");
            cLogoUrl = EvidenceClaimsUtility.GetClaimString(contents, "branding:org_logo", null);
            cMenuLogoUrl = EvidenceClaimsUtility.GetClaimString(contents, "branding:org_menu_logo", null);
            // A null expected id skips the comparison. A supplied id that differs from the
            // evidence's id turns a clean result into OrganizationMismatch.
            if (Error==LicensingError.None)
            {
                if (orgId != null)
                {
                    if (!orgId.Value.Equals(Id))
                    {
                        Error = LicensingError.OrganizationMismatch;
                    }
                }
            }
        }
    }
}
