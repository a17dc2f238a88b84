/*
 * Origin part of the evidence, read from an origin element. Besides the common claims it must
 * carry a base64 contents key, which Evidence uses to verify the contents part.
 */
using System.Xml;
using TalviMex.Manager.Logging;

namespace TalviMex.Manager.Licensing.Verification
{
	internal sealed class EvidenceOrigin : EvidencePart
    {
        /// <summary>
        /// Decodes the claim on every access; a missing, empty or non-base64 value throws
        /// InvalidOperationException.
        /// </summary>
        public byte[] ContentsPublicKeyBlob => EvidenceClaimsUtility.GetClaimBase64(claims, "evidence:contents_key");

        public EvidenceOrigin(XmlReader reader)
        {
            ReadXml(reader);
        }

        internal LicensingError VerifySignature(byte[] publicKeyBlob, System.DateTime utcNow, ILogger log)
        {
            return VerifySignature(
                publicKeyBlob,
                utcNow,
                log,
                "Origin",
                LicensingError.LicenseOriginSignatureIsInvalid,
                LicensingError.LicenseOriginSignatureHasExpired);
        }

        public override string GetXmlElementName()
        {
            return "origin";
        }

        public override void CheckClaimsIntegrity()
        {
            base.CheckClaimsIntegrity();
            // This will throw if the claim has invalid value
            EvidenceClaimsUtility.GetClaimBase64(claims, "evidence:contents_key");
        }
    }
}
