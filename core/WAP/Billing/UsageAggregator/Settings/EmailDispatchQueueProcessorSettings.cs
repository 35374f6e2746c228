using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    /// <summary>
    /// Scheduled job settings for the email dispatch queue job.
    /// </summary>
    public class EmailDispatchQueueProcessorSettings : JobProcessorBaseSettings
    {
        public EmailDispatchQueueProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
