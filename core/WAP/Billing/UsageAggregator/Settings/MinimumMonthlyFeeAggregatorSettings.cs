/*
 * Settings for the minimum monthly fee aggregator; they add nothing to the base job settings.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    using SelbeLix.Billing.WAP.Settings;

    public class MinimumMonthlyFeeAggregatorSettings : JobProcessorBaseSettings
    {
        
        public MinimumMonthlyFeeAggregatorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
