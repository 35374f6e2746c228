/*
 * Settings for the monthly invoice data generator; they add nothing to the base job settings.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class InvoiceMonthlyDataGeneratorSettings : JobProcessorBaseSettings
    {
        public InvoiceMonthlyDataGeneratorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
