/*
 * Settings for the subscription event job. They add an event source string to the base job
 * settings.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    using SelbeLix.Billing.WAP.Settings;

    public class TrisulSubscriptionEventProcessorSettings : JobProcessorBaseSettings
    {
        public string EventSource { get; set; }
        public TrisulSubscriptionEventProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
