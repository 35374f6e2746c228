/*
 * Settings for the monthly summary aggregator; they add nothing to the base job settings.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class BillingMonthlySummaryAggregatorSettings : JobProcessorBaseSettings
    {
       
        public BillingMonthlySummaryAggregatorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
