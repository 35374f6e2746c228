/*
 * Settings for the monthly billing aggregator. They add a daily-usage catch-up day count stored as
 * a string.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class BillingMonthlyAggregatorSettings : JobProcessorBaseSettings
    {
        public string DailyUsageCatchupDays { get; set; }

        public BillingMonthlyAggregatorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
