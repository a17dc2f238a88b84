using System;
using System.Collections.Generic;
using System.Globalization;
using TalviMex.Manager.Licensing.Verification;

namespace TalviMex.Manager.Licensing
{
    /// <summary>
    /// A licence read from verified evidence. Its contents claim the plan (license:plan_id, a
    /// PlanId number), optionally a period (license:start_date and license:end_date, in ticks;
    /// without an end the licence is for life) and the features (license:feature:NAME, the
    /// feature's value).
    /// </summary>
    public class RuntimeLicense : ILicense
    {
        /// <summary>
        /// The licence of an account that is not signed in.
        /// </summary>
        internal static readonly RuntimeLicense NotActivated = new RuntimeLicense(LicensingError.NoSuitableLicense);

        private const string FeaturePrefix = "license:feature:";

        private readonly Dictionary<string, string> features = new Dictionary<string, string>();
        private readonly DateTime? endDate;

        public PlanId PlanId { get; }

        public LicensingError Error { get; }

        public bool HasError => Error != LicensingError.None;

        internal RuntimeLicense(LicensingError error)
        {
            Error = error;
        }

        /// <summary>
        /// The contents must already be verified. A missing or unknown plan is WrongFormat; a
        /// period that does not hold utcNow is LicenseHasNotStartedYet or LicenseHasExpired.
        /// </summary>
        internal RuntimeLicense(EvidencePart contents, DateTime utcNow)
        {
            long? planId = contents.GetClaimLong("license:plan_id");
            if (planId == null || planId.Value == (long)PlanId.None || !Enum.IsDefined(typeof(PlanId), (int)planId.Value))
            {
                Error = LicensingError.WrongFormat;
                return;
            }
            PlanId = (PlanId)planId.Value;
            long? start = contents.GetClaimLong("license:start_date", NumberStyles.None);
            long? end = contents.GetClaimLong("license:end_date", NumberStyles.None);
            if (end != null)
                endDate = new DateTime(end.Value, DateTimeKind.Utc);
            foreach (var claim in contents)
            {
                if (claim.Key.StartsWith(FeaturePrefix, StringComparison.Ordinal))
                    features[claim.Key.Substring(FeaturePrefix.Length)] = claim.Value;
            }
            if (start != null && utcNow < new DateTime(start.Value, DateTimeKind.Utc))
                Error = LicensingError.LicenseHasNotStartedYet;
            else if (endDate != null && utcNow >= endDate.Value)
                Error = LicensingError.LicenseHasExpired;
        }

        /// <summary>
        /// A licence with an error grants no feature.
        /// </summary>
        public bool HasFeature(string name, string value)
        {
            string granted;
            return !HasError && features.TryGetValue(name, out granted) && granted == value;
        }

        /// <summary>
        /// The last day of the licence in the culture's short date form; notActivatedText without
        /// a plan, lifetimeText without an end.
        /// </summary>
        public string FormatEndDate(CultureInfo culture, string notActivatedText, string lifetimeText)
        {
            if (PlanId == PlanId.None)
                return notActivatedText;
            if (endDate == null)
                return lifetimeText;
            return endDate.Value.ToLocalTime().ToString("d", culture);
        }
    }
}
