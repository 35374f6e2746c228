/*
 * Collects ten boolean feature switches, all under AppSettingKey category "Features" and none
 * marked mandatory. This class does not link them, so each feature can be turned on or off
 * independently of the others.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class ProductFeaturesSettings : BaseSettingsGroupModel
    {
        [AppSettingKey(Category = "Features", Label = "Is Promotions feature enabled?")]
        public bool IsPromotionsFeatureEnabled { get; set; }

        [AppSettingKey(Category = "Features", Label = "Is Notifications feature enabled for Tenants?")]
        public bool IsNotificationsFeatureEnabledForTenant { get; set; }

        [AppSettingKey(Category = "Features", Label = "Is Invoices feature enabled for Tenants?")]
        public bool IsInvoicesFeatureEnabledForTenant { get; set; }

        /// <summary>
        /// Stored apart from IsInvoicesFeatureEnabledForTenant, and this class does not tie the two
        /// flags together. Any dependency between them is left to the code that reads them.
        /// </summary>
        [AppSettingKey(Category = "Features", Label = "Can Tenant download Invoice PDF?")]
        public bool CanTenantDownloadInvoicePDF { get; set; }

        [AppSettingKey(Category = "Features", Label = "Should show Co-Admin subscriptions To Tenants?")]
        public bool ShouldShowCoAdminSubscriptionsToTenants { get; set; }

        /// <summary>
        /// Pricing catalog and payment gateway each have a switch here, while their URLs live in
        /// the separate PricingCatalogSettings and PaymentGatewaySettings groups.
        /// </summary>
        [AppSettingKey(Category = "Features", Label = "Is Pricing Catalog feature enabled?")]
        public bool IsPricingCatalogFeatureEnabled { get; set; }

        [AppSettingKey(Category = "Features", Label = "Should invoke Subscription Template Operations?")]
        public bool IsInvokeSubscriptionCrudTemplates { get; set; }

        [AppSettingKey(Category = "Features", Label = "Is Payment Gateway feature enabled?")]
        public bool IsPaymentGatewayFeatureEnabled { get; set; }

        [AppSettingKey(Category = "Features", Label = "Is User Profile feature enabled for Tenants?")]
        public bool IsUserProfileFeatureEnabled { get; set; }

        [AppSettingKey(Category = "Features", Label = "Is CSP feature enabled for Tenants?")]
        public bool IsCSPFeatureEnabled { get; set; }
    }
}
