/*
 * Settings for the daily quota aggregator; they add nothing to the base job settings.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class AzureStackQuotaDailyAggregatorSettings : JobProcessorBaseSettings
    {
        public AzureStackQuotaDailyAggregatorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
