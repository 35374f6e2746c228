/*
 * Re-checks live database counts against the licence quotas and records when the licence first
 * fell out of compliance, so that a buffer-period end can be derived from that moment.
 */
using System;
using System.Linq;

namespace SelbeLix.WAP.Billing.Common.License
{
    public static partial class BillingLicenseManager
    {
        /// <summary>
        /// Holds the UTC time of the first failed validation. The next passing validation clears
        /// it, and repeated failures keep the original start time.
        /// </summary>
        private static DateTime? _invalidSince;

        /// <summary>
        /// True when the database's consumption is within every quota of the installed licence.
        /// </summary>
        public static bool ValidateLicense(ISelbeLixBillingRepository db)
        {
            var features = GetProductFeatures();
            // The && chain stops at the first failure, so later database counts are not queried.
            // The VAC quota applies only when the VACIntegration feature is present.
            bool valid = features != null
                && WithinQuota(features, "MaxSubscriptions", db.GetActiveSubscriptionsCount())
                && WithinQuota(features, "MaxPricingProfiles", db.GetPricingProfilesCount())
                && WithinQuota(features, "MaxNotificationRules", db.GetAlertRulesCount())
                && (features.GetEnabledFeatureIfExists("VACIntegration") == null || WithinQuota(features, "MaxVACSubscriptions", db.GetVacSubscriptionsCount()));

            if (valid)
            {
                _invalidSince = null;
            }
            else if (_invalidSince == null)
            {
                _invalidSince = DateTime.UtcNow;
            }

            return valid;
        }

        public static string GetInvalidationBufferPeriodExpiry(ISelbeLixBillingRepository db)
        {
            if (_invalidSince == null && ValidateLicense(db))
            {
                return string.Empty;
            }

            // This line is reached only with a value: either an earlier failure recorded it, or
            // the ValidateLicense call just above failed and set it. The result is that time plus
            // GetBufferPeriodDays days, as a short date in the current culture.
            return _invalidSince.Value.AddDays(GetBufferPeriodDays()).ToShortDateString();
        }

        private static bool WithinQuota(ProductFeatures features, string quotaName, int consumed)
        {
            var quota = features.EnabledFeatures.SelectMany(f => f.Quotas).FirstOrDefault(q => q.Name == quotaName);
            // Unlike CheckQuota, a quota the licence does not define counts as within limits.
            return quota == null || consumed <= quota.Value;
        }
    }
}
