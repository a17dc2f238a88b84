/*
 * Lists licensing failure reasons covering start and expiry dates, contents and origin signatures,
 * program, installation, organization, format, file reading and unsupported license kinds.
 */
namespace TalviMex.Manager.Licensing
{
    public enum LicensingError
    {
        /// <summary>
        /// Implicitly zero, so default(LicensingError) means no error.
        /// </summary>
        None,
        Generic,
        NoSuitableLicense,
        LicenseHasNotStartedYet,
        LicenseHasExpired,
        LicenseContentsSignatureHasExpired,
        LicenseContentsSignatureIsInvalid,
        LicenseOriginSignatureHasExpired,
        LicenseOriginSignatureIsInvalid,
        LicenseOriginMismatch,
        ProgramMismatch,
        InstallationMismatch,
        WrongFormat,
        CantReadLicenseFile,
        PersonalLicenseIsNotSupported,
        OrganizationMismatch,
        SublicenseIsNotSupported,
    }
}
