/*
 * Settings for the user invoice aggregator; they add nothing to the base job settings.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class UserInvoiceAggregatorSettings : JobProcessorBaseSettings
    {
        public UserInvoiceAggregatorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
