/*
 * Contents part of the evidence, read from a contents element. Its signature check reports
 * contents-specific invalid and expired errors through the shared EvidencePart routine.
 */
using System.Xml;
using TalviMex.Manager.Logging;

namespace TalviMex.Manager.Licensing.Verification
{
    internal sealed class EvidenceContents : EvidencePart
    {
        public EvidenceContents(XmlReader reader)
        {
            ReadXml(reader);
        }

        /// <summary>
        /// The caller picks the key: the built-in key for single-part evidence, or the origin's
        /// contents key otherwise.
        /// </summary>
        internal LicensingError VerifySignature(byte[] publicKeyBlob, System.DateTime utcNow, ILogger log)
        {
            return VerifySignature(
                publicKeyBlob,
                utcNow,
                log,
                "Contents",
                LicensingError.LicenseContentsSignatureIsInvalid,
                LicensingError.LicenseContentsSignatureHasExpired);
        }

        public override string GetXmlElementName()
        {
            return "contents";
        }
    }
}
