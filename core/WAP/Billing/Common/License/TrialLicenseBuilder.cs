/*
 * Builds the trial ProductFeatures record from a fixed list of feature names. Each feature gets
 * its own trial license, and every license carries the same expiration as the product. It also
 * defines two plain data shapes, one for a trial sign-up request and one for consumed quotas keyed
 * by name.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.License
{
    /// <summary>
    /// Describes the trial the licensing server is asked for: every billing feature, as a trial, for
    /// the "TrialLicenseDays" app setting (30 by default).
    /// </summary>
    public static class TrialLicenseBuilder
    {
        /// <summary>
        /// Every trial built gets each of these names, in this order, so a name added here is
        /// enabled in all trials created after that.
        /// </summary>
        private static readonly string[] TrialFeatures =
        {
            "Core", "PaymentGateway", "UserProfile", "CSPIntegration", "VACIntegration", "WHMCSIntegration",
            "UsageExtensibility", "StripeIntegration", "PayUMoneyIntegration", "AzureStackQuotaCollector"
        };

        public static ProductFeatures ConstructTrialLicense()
        {
            int days;
            // A missing setting yields "30", and a present but non-integer value such as "thirty"
            // fails the parse, so both cases give 30 days.
            if (!int.TryParse(SelbeLix.WAP.Common.Utils.TryGetAppSetting("TrialLicenseDays", "30"), out days))
            {
                days = 30;
            }

            // The count starts at today's UTC midnight, not the current time, so a 30-day trial
            // ends 30 days after the start of the UTC day it was created.
            var expiration = DateTime.UtcNow.Date.AddDays(days);
            var trial = new ProductFeatures
            {
                ProductName = "SelbeLix Billing",
                InstalledVersion = typeof(TrialLicenseBuilder).Assembly.GetName().Version.ToString(),
                Expiration = expiration
            };

            foreach (var name in TrialFeatures)
            {
                // Each feature gets a separate license object, but the expiration is shared with
                // the product, so the features and the product lapse together.
                trial.EnabledFeatures.Add(new ProductFeature(name)
                {
                    License = new ProductFeatureLicense { LicenseType = SelbeLix.License.LicenseType.Trial.ToString(), Expiration = expiration }
                });
            }

            return trial;
        }
    }

    public class TrialLicenseRequestIn
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CompanyName { get; set; }
        public string Designation { get; set; }
        public string EmailId { get; set; }
        public string ContactPhone { get; set; }
        public string RecaptchaResponse { get; set; }
        public string RedirectUrl { get; set; }
    }

    public class LicenseQuotaDetails
    {
        public Dictionary<string, int> ConsumedQuotas { get; set; }
    }
}
