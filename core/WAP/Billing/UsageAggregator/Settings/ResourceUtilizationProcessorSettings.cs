/*
 * Settings for the resource utilization job; they add nothing to the base job settings.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    using SelbeLix.Billing.WAP.Settings;

    public class ResourceUtilizationProcessorSettings : JobProcessorBaseSettings
    {
        public ResourceUtilizationProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
