/*
 * Supplies the built-in RSA key blob, decoded from base64 once at type initialisation.
 * OrganizationInfo passes it to Evidence.VerifyClient, and from there it reaches ImportCspBlob.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace TalviMex.Manager.Licensing.Verification
{
	internal static class EvidenceValidationSettings
    {
	    internal static byte[] PublicKeyBytes => _publicKeyBytes;

	    [SuppressMessage("ReSharper", "InconsistentNaming")]
        private static byte[] _publicKeyBytes = Convert.FromBase64String("BgIAAACkAABSU0ExAAgAAAEAAQDlqiDRehWJhYG4kL5PZbZMICR19j9yP9EEUyz8cXj12rajf6V2srz2E/vmlKSg1AMDNuJyZlTQSaef9QfU7S4NC95UFzbmdEB6ovnzN0lurpwtRxQfHtSih+YJs6/1d0TFOaNtbKg+da1On2E6W2EU8ovOO2NL2b0ntdwoX3C/da4O1jtsZENsxPt8icLdOtQ8Bj3pobBkIWBY7jGjE8GFfi1jWsjFjT5O1MQ+aEQ0aacYozU31jnW7ylLHy8aF6FWYp8I5tw1Hx9PzvFU++8HSeMkPB4ByY7C6jIVUf3TnOz45CFPR4XFylOa8kQKcc8H5Q8HoAQ5hGHWLElTIAf9");
    }
}
