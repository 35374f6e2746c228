/*
 * Groups the five admin settings sections (product features, invoice PDF, CSP, email notification
 * and Stripe) into one object; none is created here, so each stays null until assigned.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(AdminSettingsGroupModel), "BillingExtension.DataModels")]
    public sealed class AdminSettingsGroupModel
    {
        public ProductFeaturesSettingsModel ProductFeaturesSettings { get; set; }

        public InvoicePdfSettingsModel InvoicePdfSettings { get; set; }

        public CspSettingsModel CspSettings { get; set; }

        public EmailNotificationSettingsModel EmailNotificationSettings { get; set; }

        public StripeSettingsModel StripeSettings { get; set; }
    }
}
