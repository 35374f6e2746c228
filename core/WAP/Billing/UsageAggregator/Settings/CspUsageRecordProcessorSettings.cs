/*
 * Job settings that carry the customer and subscription ids, app credentials, resource URL,
 * authority and domain used to fetch usage, plus the usage windows.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class CspUsageRecordProcessorSettings : JobProcessorBaseSettings
    {
        public string CustomerId { get; set; }

        public string AzureSubscriptionId { get; set; }

        public string AadAppId { get; set; }

        public string AadUsername { get; set; }

        public string AadPassword { get; set; }

        public string ResourceUrl { get; set; }

        public string TenantAuthority { get; set; }

        public string CommonDomain { get; set; }
        /// <summary>
        /// These windows are strings, so their readers must parse them before use.
        /// </summary>
        public string NumberOfDaysOfUsage { get; set; }
        public string NumberOfHoursOfNoUsage { get; set; }

        public CspUsageRecordProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
