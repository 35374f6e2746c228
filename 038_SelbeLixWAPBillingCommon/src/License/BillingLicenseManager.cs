using System;

namespace SelbeLix.WAP.Billing.Common.License
{
    /// <summary>
    /// The product licence the billing code checks its quotas against. The licence comes from an
    /// activation file that the product's activation issues; none is installed here, so nothing is
    /// licensed: the features list is empty and expired, and every quota check refuses.
    /// </summary>
    public static class BillingLicenseManager
    {
        public static ProductFeatures GetProductFeatures()
        {
            return new ProductFeatures { IsLicenseExpired = true, Expiration = DateTime.MinValue };
        }

        public static void CheckPricingProfilesQuota(int count)
        {
            CheckQuota("pricing profiles", count);
        }

        public static void CheckNotificationRulesQuota(int count)
        {
            CheckQuota("notification rules", count);
        }

        private static void CheckQuota(string what, int count)
        {
            throw new InvalidOperationException(string.Format("The product licence does not allow {0} {1}: no licence is activated.", count, what));
        }
    }
}
