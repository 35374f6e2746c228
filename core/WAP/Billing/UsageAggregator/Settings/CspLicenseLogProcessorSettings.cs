/*
 * Settings for the license log job. They add a usage day count stored as a string.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class CspLicenseLogProcessorSettings : JobProcessorBaseSettings
    {
        public string NumberOfDaysOfUsage { get; set; }
        public CspLicenseLogProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
