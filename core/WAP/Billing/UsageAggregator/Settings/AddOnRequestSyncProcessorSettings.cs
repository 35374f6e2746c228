/*
 * Settings for the add-on request sync job. They add a retry limit held as a string, which its
 * readers must parse.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class AddOnRequestSyncProcessorSettings : JobProcessorBaseSettings
    {
        public string MaxAutoRetry { get; set; }

        public AddOnRequestSyncProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
