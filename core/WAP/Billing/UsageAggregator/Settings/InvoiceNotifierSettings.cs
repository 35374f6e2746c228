/*
 * Settings for the invoice notifier. They add a due date and a notification email date, both held
 * as integers.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Settings
{
    using SelbeLix.Billing.WAP.Settings;

    public class InvoiceNotifierSettings : JobProcessorBaseSettings
    {
        public int InvoiceDueDate { get; set; }

        public int NotificationEmailDate { get; set; }

        public InvoiceNotifierSettings(SettingsReader sr)
            : base(sr)
        {
        }
    }
}
