/*
 * Settings for the processor. They add a catch-up hour count stored as a string rather than a
 * number.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class VacProcessorSettings : JobProcessorBaseSettings
    {
        public string CatchupHours { get; set; }

        public VacProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
