/*
 * Reads typed claim values in two styles. The dictionary overloads are strict: a claim that is
 * missing, empty or fails to parse ends in an exception, and the evidence parts use them for
 * required claims. The EvidencePart extension overloads are lenient and return a default or null
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace TalviMex.Manager.Licensing.Verification
{
    internal static class EvidenceClaimsUtility
    {
        /// <summary>
        /// An existing key with an empty value is treated the same as a missing key.
        /// </summary>
        public static string EnsureClaimExists(IDictionary<string, string> dict, string claimType)
        {
            string value;
            if (dict.TryGetValue(claimType, out value))
            {
                if (!string.IsNullOrEmpty(value))
                {
                    return value;
                }
            }
            throw new InvalidOperationException();
        }

        public static Guid GetClaimGuid(IDictionary<string, string> dict, string claimType)
        {
            // A value that is present but malformed surfaces as the FormatException from the Guid
            // constructor, not as InvalidOperationException.
            return new Guid(EnsureClaimExists(dict, claimType));
        }

        public static long GetClaimLong(IDictionary<string, string> dict, string claimType, NumberStyles style = NumberStyles.AllowLeadingSign)
        {
            long value;
            if (long.TryParse(EnsureClaimExists(dict, claimType), style, NumberFormatInfo.InvariantInfo, out value))
            {
                return value;
            }
            throw new InvalidOperationException();
        }

        /// <summary>
        /// The claim holds a tick count. NumberStyles.None admits digits only, so
        /// "621355968000000000" gives 1970-01-01 00:00 UTC. A sign, a space or a long overflow ends
        /// in InvalidOperationException, and a count past DateTime.MaxValue makes the constructor
        /// throw.
        /// </summary>
        public static DateTime GetClaimDateTimeUtc(IDictionary<string, string> dict, string claimType)
        {
            return new DateTime(GetClaimLong(dict, claimType, NumberStyles.None), DateTimeKind.Utc);
        }

        public static byte[] GetClaimBase64(IDictionary<string, string> dict, string claimType)
        {
            string base64String = EnsureClaimExists(dict, claimType);
            try
            {
                return Convert.FromBase64String(base64String);
            }
            catch (FormatException)
            {
                throw new InvalidOperationException();
            }
        }
        
        /// <summary>
        /// An empty value is returned as is; defaultValue replaces only an absent claim.
        /// </summary>
        internal static string GetClaimString(this EvidencePart evidencePart, string claimType, string defaultValue)
        {
            string value;
            if (evidencePart.TryGetValue(claimType, out value))
            {
                return value;
            }
            return defaultValue;
        }
        
        /// <summary>
        /// Only absolute URIs are accepted. A relative or unparsable value yields null, as does an
        /// absent or empty claim.
        /// </summary>
        internal static Uri GetClaimUri(this EvidencePart evidencePart, string claimType)
        {
            string uriString = evidencePart.GetClaimString(claimType, null);
            if (string.IsNullOrEmpty(uriString))
            {
                return null;
            }
            Uri uri;
            if (Uri.TryCreate(uriString, UriKind.Absolute, out uri))
            {
                return uri;
            }
            return null;
        }

        internal static long? GetClaimLong(this EvidencePart evidencePart, string claimType, NumberStyles style = NumberStyles.AllowLeadingSign)
        {
            string longString;
            long value;
            if (evidencePart.TryGetValue(claimType, out longString))
            {
                if (long.TryParse(longString, style, NumberFormatInfo.InvariantInfo, out value))
                {
                    return value;
                }
            }
            return null;
        }

        /// <summary>
        /// The claim is a tick count, so "600000000" becomes 60 seconds. A missing, signed or
        /// unparsable value gives null.
        /// </summary>
        internal static TimeSpan? GetClaimTimeSpan(this EvidencePart evidencePart, string claimType)
        {
            var value = evidencePart.GetClaimLong(claimType, NumberStyles.None);
            if (value != null)
            {
                return new TimeSpan(value.Value);
            }
            return null;
        }
    }
}
