namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    using Billing.WAP.Settings;

    /// <summary>
    /// Subscription event job settings, including the event source to read from.
    /// </summary>
    public class LanvitorSubscriptionEventProcessorSettings : JobProcessorBaseSettings
    {
        public string EventSource { get; set; }
        public LanvitorSubscriptionEventProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
