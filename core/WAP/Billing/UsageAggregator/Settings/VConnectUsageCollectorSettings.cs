/*
 * Settings for the usage collector; they add nothing to the base job settings.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class VConnectUsageCollectorSettings : JobProcessorBaseSettings
    {
        public VConnectUsageCollectorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
