/*
 * Declares an account manager whose only state is a newly created LicenseInfo.
 */
using TalviMex.Manager.Licensing;

namespace TalviMex.Manager
{
    public class EmptyAccount : IAccountManager
    {
        private readonly ILicenseInfo licenseInfo = new LicenseInfo();
    }
}
