/*
 * Declares read-only first and last name fields that start as empty strings, a plan field that
 * starts at PlanId.Basic, and a logger named after the type.
 */
using System.Diagnostics.CodeAnalysis;
using TalviMex.Manager.Logging;

namespace TalviMex.Manager.Licensing
{
    public class LicenseInfo : ILicenseInfo
    {
        private static readonly ILogger log = new Logger(typeof(LicenseInfo).FullName);

        private readonly string _firstName = string.Empty;
        private readonly string _lastName = string.Empty;
        private readonly PlanId _planId = PlanId.Basic;
    }
}
