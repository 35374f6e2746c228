/*
 * Settings for the usage events job; they add nothing to the base job settings.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    using SelbeLix.Billing.WAP.Settings;

    public class UsageEventsProcessorSettings : JobProcessorBaseSettings
    {
        public UsageEventsProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
