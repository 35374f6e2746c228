/*
 * Settings for the monthly quota aggregator. They add a catch-up day count held as a string.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class AzureStackQuotaMonthlyAggregatorSettings : JobProcessorBaseSettings
    {
        public string DailyQuotaCatchupDays { get; set; }
        public AzureStackQuotaMonthlyAggregatorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
