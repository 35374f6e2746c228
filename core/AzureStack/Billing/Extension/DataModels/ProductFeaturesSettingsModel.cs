/*
 * Holds the admin on/off switches for features and tenant options such as invoices, notifications,
 * PDF downloads, pricing catalog, payment gateway, CSP and Stripe payment; every switch is false
 * until set, and none depends on another here.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(ProductFeaturesSettingsModel), "BillingExtension.DataModels")]
    public sealed class ProductFeaturesSettingsModel
    {
        public bool IsPromotionsFeatureEnabled { get; set; }

        public bool IsNotificationsFeatureEnabledForTenant { get; set; }

        public bool IsInvoicesFeatureEnabledForTenant { get; set; }

        public bool CanTenantDownloadInvoicePDF { get; set; }

        public bool ShouldShowCoAdminSubscriptionsToTenants { get; set; }

        public bool IsPricingCatalogFeatureEnabled { get; set; }

        public bool IsInvokeSubscriptionCrudTemplates { get; set; }

        public bool IsPaymentGatewayFeatureEnabled { get; set; }

        public bool IsUserProfileFeatureEnabled { get; set; }

        public bool IsCSPFeatureEnabled { get; set; }

        public bool AllowTenantsToPayViaStripe { get; set; }

        public bool ShowOnlyAzureStackQuotaBlades { get; set; }
    }
}
