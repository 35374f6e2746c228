/*
 * Settings for the subscription state job; they add nothing to the base job settings.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    using SelbeLix.Billing.WAP.Settings;

    public class SubscriptionStateProcessorSettings : JobProcessorBaseSettings
    {
        public SubscriptionStateProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
