/*
 * Base for a signed evidence section. It loads claims and an optional base64 signature from XML,
 * requires the org id, issue date and expiry claims, and verifies the signature with RSA PKCS#1
 * over SHA-256. The signed bytes are not the input text but the part re-serialized by ToXml
 * without its signature, with claims in sorted key order. Verification therefore ignores the claim
 * order and formatting of the source XML. Subclasses supply the element name and the error codes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using TalviMex.Manager.Logging;

namespace TalviMex.Manager.Licensing.Verification
{
	[DefaultMember("Item")]
	internal abstract class EvidencePart : IEnumerable<KeyValuePair<string, string>>
    {
        /// <summary>
        /// Kept sorted so that ToXml writes claims in a stable order, and the hash depends on that
        /// order.
        /// </summary>
        protected readonly SortedDictionary<string, string> claims = new SortedDictionary<string, string>();

        public abstract string GetXmlElementName();

        /// <summary>
        /// Both this property and SignatureExpirationDate re-parse the claim on each access;
        /// CheckClaimsIntegrity has already rejected parts where that would fail.
        /// </summary>
        public Guid OrgId => EvidenceClaimsUtility.GetClaimGuid(claims, "evidence:org_id");

        public DateTime SignatureExpirationDate => EvidenceClaimsUtility.GetClaimDateTimeUtc(claims, "evidence:signature_expiration_date");

        public byte[] Signature { get; private set; }
        
        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return claims.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return claims.GetEnumerator();
        }

        public IEnumerable<string> Keys => claims.Keys;
        
        public bool TryGetValue(string key, out string value)
        {
            return claims.TryGetValue(key, out value);
        }

        /// <summary>
        /// Writes the part as an unindented XML fragment, encodes it as UTF-8 without a byte order
        /// mark, and hashes it with SHA-256. Any change to ToXml or to these writer settings
        /// changes the hash and breaks every existing signature.
        /// </summary>
        private byte[] GetDataHash()
        {
            var xmlBuilder = new System.Text.StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings
            {
                Encoding = System.Text.Encoding.UTF8,
                Indent = false,
                NewLineOnAttributes = false,
                ConformanceLevel = ConformanceLevel.Fragment
            };
            using (var hashStream = XmlWriter.Create(xmlBuilder, settings))
            {
                // The writer is disposed before xmlBuilder is read so that all output has been
                // flushed.
                ToXml(hashStream, false);
            }
            using (var sha256 = System.Security.Cryptography.SHA256.Create())
            {
                byte[] dataToHash = new System.Text.UTF8Encoding(false).GetBytes(xmlBuilder.ToString());
                return sha256.ComputeHash(dataToHash);
            }
        }

        protected void RemoveSignature()
        {
            Signature = null;
        }

        private bool VerifySignature(RSA rsa)
        {
            byte[] hash = GetDataHash();
            RSAPKCS1SignatureDeformatter rsaFormatter = new RSAPKCS1SignatureDeformatter(rsa);
            rsaFormatter.SetHashAlgorithm("SHA256");
            return rsaFormatter.VerifySignature(hash, Signature);
        }

        public bool VerifySignature(byte[] publicKeyBlob)
        {
            // An unsigned part fails before the key blob is imported.
            if (Signature == null)
            {
                return false;
            }
            using (var rsa = new RSACryptoServiceProvider())
            {
                rsa.ImportCspBlob(publicKeyBlob);
                return VerifySignature(rsa);
            }
        }

        protected LicensingError VerifySignature(byte[] publicKeyBlob, System.DateTime utcNow, ILogger log, string partName, LicensingError errInvalid, LicensingError errExpired)
        {
            // Expiry is checked only after the signature is valid, and the test is strict, so at
            // the exact expiry instant the part counts as expired.
            if (VerifySignature(publicKeyBlob))
            {
                if (utcNow < SignatureExpirationDate)
                {
                    return LicensingError.None;
                }
                log.ErrorFormat("Signature on {0} part of Evidence has expired", partName);
                return errExpired;
            }
            log.ErrorFormat("Signature on {0} part of Evidence is invalid", partName);
            return errInvalid;
        }

        protected void ReadXml(XmlReader reader)
        {
            string elementName = GetXmlElementName();
            if (!reader.IsStartElement() || reader.Name!=elementName || !reader.Read())
            {
                throw new XmlException();
            }
            // Reset before reading so that a second read does not keep claims or a signature from
            // earlier input.
            claims.Clear();
            RemoveSignature();
            while (reader.ReadUntilElement(elementName, "claim", "signature"))
            {
                switch (reader.Name)
                {
                    case "claim":
                        // The type must be the first attribute of a claim, and a repeated claim
                        // type makes Add throw ArgumentException.
                        if (!reader.MoveToFirstAttribute() || reader.Name != "type")
                        {
                            throw new XmlException();
                        }
                        var claimType = reader.Value;
                        claims.Add(claimType, reader.ReadInnerText());
                        reader.ReadEndElement();
                        break;
                    case "signature":
                        var base64Signature = reader.ReadInnerText();
                        // A later signature element replaces an earlier one, and invalid base64
                        // throws FormatException.
                        Signature = Convert.FromBase64String(base64Signature);
                        reader.ReadEndElement();
                        break;
                }
            }
            reader.ReadEndElement();
            // Runs after the closing tag, so a part missing a required claim fails while loading
            // rather than at verification.
            CheckClaimsIntegrity();
        }

        public virtual void CheckClaimsIntegrity()
        {
            // This will throw if some claim has invalid value
            EvidenceClaimsUtility.GetClaimGuid(claims, "evidence:org_id");
            // Both date claims must be digit-only tick counts.
            EvidenceClaimsUtility.GetClaimDateTimeUtc(claims, "evidence:issue_date");
            EvidenceClaimsUtility.GetClaimDateTimeUtc(claims, "evidence:signature_expiration_date");
        }

        public void ToXml(XmlWriter writer, bool includeSignature)
        {
            writer.WriteStartElement(GetXmlElementName());
            foreach (var kvp in claims)
            {
                writer.WriteStartElement("claim");
                writer.WriteAttributeString("type", kvp.Key);
                writer.WriteString(kvp.Value);
                writer.WriteEndElement();
            }
            // GetDataHash passes false here, so the signature is never part of the data it signs.
            if (includeSignature && Signature != null)
            {
                writer.WriteStartElement("signature");
                writer.WriteString(Convert.ToBase64String(Signature));
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }
    }
}
