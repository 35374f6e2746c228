/*
 * Portal model of Stripe payment settings: the publishable and secret keys, the zero-decimal
 * currencies as one string, and the billing tenant extension URL.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(StripeSettingsModel),
    "BillingExtension.DataModels")]
    public sealed class StripeSettingsModel
    {
        public string StripePublishableKey { get; set; }
        public string StripeSecretKey { get; set; }
        public string StripeZeroDecimalCurrencies { get; set; }
        public string BillingTenantExtUrl { get; set; }
    }
}
