/*
 * Settings for the billing events job. They add a buffer time in minutes, typed int unlike the
 * string-valued settings elsewhere.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class BillingEventsProcessorSettings : JobProcessorBaseSettings
    {
        public int EventProcessBufferTimeInMinutes { get; set; }

        public BillingEventsProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
