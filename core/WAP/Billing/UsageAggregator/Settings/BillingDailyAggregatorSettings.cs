/*
 * Settings for the daily billing aggregator; they add nothing to the base job settings.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class BillingDailyAggregatorSettings : JobProcessorBaseSettings
    {
        public BillingDailyAggregatorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
