/*
 * Settings for the alert rules job; they add nothing to the base job settings.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    using SelbeLix.Billing.WAP.Settings;

    public class AlertRulesProcessorSettings : JobProcessorBaseSettings
    {
        public AlertRulesProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
