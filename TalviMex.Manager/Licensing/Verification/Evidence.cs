/*
 * Parses an evidence XML document into an optional origin part and a required contents part, then
 * checks them as a chain. With no origin, the given key must have signed the contents. With an
 * origin, the given key signs the origin, the origin carries the key that signs the contents, and
 * both parts must name the same non-empty organization id.
 */
using System.Xml;
using TalviMex.Manager.Logging;

namespace TalviMex.Manager.Licensing.Verification
{
	internal sealed class Evidence
    {
        public EvidenceOrigin Origin { get; }
        public EvidenceContents Contents { get; }

        public Evidence(XmlReader reader)
        {
            reader.ReadUntilElement(null, "evidence");
            reader.Read();
            // The origin, when present, must come before the contents. A document with contents
            // first fails at the final ReadEndElement, because the origin's start tag is found
            // where the closing evidence tag should be.
            reader.ReadUntilElement(null, "origin", "contents");
            if (reader.Name == "origin")
            {
                Origin = new EvidenceOrigin(reader);
                reader.ReadUntilElement(null, "contents");
                Contents = new EvidenceContents(reader);
            }
            else
            {
                Contents = new EvidenceContents(reader);
            }
            reader.ReadEndElement();
        }

        public LicensingError VerifyClient(byte[] publicKeyBlob, bool isOriginPartSupported, ILogger log)
        {
            // One timestamp serves both parts, so their expiry checks agree.
            System.DateTime utcNow = System.DateTime.UtcNow;
            if (Origin == null)
            {
                return Contents.VerifySignature(publicKeyBlob, utcNow, log);
            }
            if (!isOriginPartSupported)
            {
                log.Error("Sublicense is not supported");
                return LicensingError.SublicenseIsNotSupported;
            }
            LicensingError licenseCheckError = Origin.VerifySignature(publicKeyBlob, utcNow, log);
            if (licenseCheckError != LicensingError.None)
            {
                return licenseCheckError;
            }
            licenseCheckError = Contents.VerifySignature(Origin.ContentsPublicKeyBlob, utcNow, log);
            if (licenseCheckError != LicensingError.None)
            {
                return licenseCheckError;
            }
            // An empty org id is refused before the equality test, so two parts that both carry
            // the empty id still fail.
            if (Contents.OrgId.Equals(System.Guid.Empty))
            {
                log.ErrorFormat("{0} on {1} part of Evidence is empty", "OrgId", "Contents");
                return LicensingError.LicenseOriginMismatch;
            }
            if (Contents.OrgId.Equals(Origin.OrgId))
            {
                return LicensingError.None;
            }
            log.ErrorFormat("{0} is not matching. It is {1:D} on {2} part of Evidence, but {3:D} on {4} part of Evidence", "OrgId", Contents.OrgId, "Contents", Origin.OrgId, "Origin");
            return LicensingError.LicenseOriginMismatch;
        }
    }
}
