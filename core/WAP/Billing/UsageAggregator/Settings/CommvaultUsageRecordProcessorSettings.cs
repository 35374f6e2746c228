/*
 * Job settings for a usage collector that reaches an endpoint with a user name and password. They
 * also hold a catch-up hour count, and every value is a string.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class CommvaultUsageRecordProcessorSettings : JobProcessorBaseSettings
    {
        public string CatchupHours { get; set; }
        public string CommvaultEndpointUrl { get; set; }
        public string CommvaultUser { get; set; }
        public string CommvaultPassword { get; set; }
        public CommvaultUsageRecordProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
