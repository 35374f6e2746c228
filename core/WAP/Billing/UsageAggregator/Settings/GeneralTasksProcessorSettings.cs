/*
 * Settings for the general tasks job. They add two on/off switches for subscription syncing, and
 * both are stored as strings.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    using SelbeLix.Billing.WAP.Settings;

    public class GeneralTasksProcessorSettings : JobProcessorBaseSettings
    {
        public GeneralTasksProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }

        public string IsSyncingSubscriptionNameEnabled { get; set; }

        public string IsSyncingAzsSubscriptionsEnabled { get; set; }
    }
}
