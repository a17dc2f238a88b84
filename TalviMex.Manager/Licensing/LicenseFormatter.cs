/*
 * Turns licensing error values and plan ids into fixed display strings with a switch. The langAbbr
 * parameter of both methods is never read.
 */
namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// Texts of licence errors and plans. The texts are English for every language.
    /// </summary>
    public class LicenseFormatter
    {
        public string FormatErrorMessage(LicensingError error, string langAbbr)
        {
            switch (error)
            {
                // None also has a text, so the state after a successful check can be shown through
                // this same method.
                case LicensingError.None:
                    return "License is active";
                case LicensingError.NoSuitableLicense:
                    return "No suitable license is found";
                case LicensingError.LicenseHasNotStartedYet:
                    return "License has not started yet";
                case LicensingError.LicenseHasExpired:
                    return "License has expired";
                // The signature checks on the contents and on the issuer fail separately, each by
                // expiry or invalidity, and get four separate texts.
                case LicensingError.LicenseContentsSignatureHasExpired:
                    return "License signature has expired";
                case LicensingError.LicenseContentsSignatureIsInvalid:
                    return "License signature is not valid";
                case LicensingError.LicenseOriginSignatureHasExpired:
                    return "License issuer's signature has expired";
                case LicensingError.LicenseOriginSignatureIsInvalid:
                    return "License issuer's signature is not valid";
                case LicensingError.LicenseOriginMismatch:
                    return "License does not match its issuer";
                case LicensingError.ProgramMismatch:
                    return "License is for another program";
                case LicensingError.InstallationMismatch:
                    return "License is for another installation";
                case LicensingError.WrongFormat:
                    return "License has a wrong format";
                case LicensingError.CantReadLicenseFile:
                    return "License file cannot be read";
                case LicensingError.PersonalLicenseIsNotSupported:
                    return "Personal license is not supported";
                case LicensingError.OrganizationMismatch:
                    return "License is for another organization";
                case LicensingError.SublicenseIsNotSupported:
                    return "Sublicense is not supported";
                // Any value without a case, including an undefined number cast to LicensingError,
                // gets this generic text.
                default:
                    return "License error";
            }
        }

        public string FormatPlanTitle(PlanId planId, string langAbbr)
        {
            // Other plans show the enum member name, so a member Pro gives "Pro". A number with no
            // member gives its digits.
            return planId == PlanId.None ? "No plan" : planId.ToString();
        }
    }
}
