/*
 * Job settings with the subscription list, tenant and app credentials, and service URLs used to
 * collect usage, plus the usage windows.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class AzureUsageRecordProcessorSettings : JobProcessorBaseSettings
    {
        public string AzureSubscriptionIdCsv { get; set; }

        public string AzureTenantId { get; set; }

        public string AadAppId { get; set; }

        public string AadAppPassword { get; set; }


        public string ARMBillingServiceURL { get; set; }

        public string ResourceUrl { get; set; }

        public string TenantAuthority { get; set; }
        /// <summary>
        /// Both windows are stored as strings and must be parsed by their readers.
        /// </summary>
        public string NumberOfDaysOfUsage { get; set; }
        public string NumberOfHoursOfNoUsage { get; set; }
        
        public AzureUsageRecordProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
