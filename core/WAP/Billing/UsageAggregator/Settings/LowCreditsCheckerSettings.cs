/*
 * Settings for the low-credit checker. They add a suspend-on-low-credit flag stored as a string
 * rather than a bool.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    using SelbeLix.Billing.WAP.Settings;

    public class LowCreditsCheckerSettings : JobProcessorBaseSettings
    {
        public string IsAutoSuspendSubscriptionOnLowCredit { get; set; }

        

        public LowCreditsCheckerSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
