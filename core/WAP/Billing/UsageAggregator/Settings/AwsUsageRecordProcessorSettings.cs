/*
 * Job settings that add one connection string to the base settings read through SettingsReader.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class AwsUsageRecordProcessorSettings : JobProcessorBaseSettings
    {
        public string AWSConnectionString { get; set; }
        public AwsUsageRecordProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
    
}
