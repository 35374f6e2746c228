/*
 * Settings for the invoice processor. They add an auto-approve flag and a zero-amount dispatch
 * flag, stored as strings, not booleans.
 */
using SelbeLix.Billing.WAP.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    public class InvoiceProcessorSettings : JobProcessorBaseSettings
    {
        public string IsAutoApproveInvoices { get; set; }
        public string IsDispatchInvoicesWithZeroAmount { get; set; }

        public InvoiceProcessorSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
