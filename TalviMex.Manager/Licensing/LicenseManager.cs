/*
 * Stores the SessionProfile given to its internal constructor, so only code with internal access
 * can create one, and has a logger named after the type.
 */
using System.Diagnostics.CodeAnalysis;
using TalviMex.Manager.Logging;

namespace TalviMex.Manager.Licensing
{
    public class LicenseManager : ILicenseManager
    {
        private static readonly ILogger log = new Logger(typeof(LicenseManager).FullName);
        private readonly SessionProfile sessionProfile;
        
        internal LicenseManager(SessionProfile sessionProfile)
        {
            this.sessionProfile = sessionProfile;
        }
    }
}
