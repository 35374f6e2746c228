/*
 * Settings for the usage processor: endpoint address and credentials, a raw-usage catch-up hour
 * count and an extended-properties switch, every one stored as a string.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class UsageProcessorSettings : JobProcessorBaseSettings
    {
        public string EndpointBaseAddress { get;  set; }

        public string EndpointUsername { get;  set; }

        public string EndpointPassword { get;  set; }

        public string CatchupHoursForRawUsage { get;  set; }

        public string IncludeExtendedResourcePropeties { get; set; }

        public UsageProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
