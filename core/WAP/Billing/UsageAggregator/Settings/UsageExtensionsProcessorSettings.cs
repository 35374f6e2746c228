/*
 * Settings for the usage extensions job. They add a settings path string to the base job settings.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    using SelbeLix.Billing.WAP.Settings;

    public class UsageExtensionsProcessorSettings : JobProcessorBaseSettings
    {
        public string SettingsPath { get; set; }
        public UsageExtensionsProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
