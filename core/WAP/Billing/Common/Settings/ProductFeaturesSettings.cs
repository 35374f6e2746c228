/*
 * Gathers product feature switches into one settings group, with labels phrased as yes-or-no
 * questions. Each constructor that takes a reader passes it and an isMAS flag to the base class,
 * and the one-argument form fixes that flag at false. The parameterless form reads nothing.
 */
using SelbeLix.Billing.AppSettings;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// Feature switches, all bool and all tagged with the "Features" category.
    /// </summary>
    public class ProductFeaturesSettings : BillingSettings, ISettingsGroupModel
    {
        [AppSettingKey(Category = "Features", Label = "Is Promotions feature enabled?")]
        public bool IsPromotionsFeatureEnabled { get; set; }

        [AppSettingKey(Category = "Features", Label = "Is Notifications feature enabled for Tenants?")]
        public bool IsNotificationsFeatureEnabledForTenant { get; set; }

        [AppSettingKey(Category = "Features", Label = "Is Invoices feature enabled for Tenants?")]
        public bool IsInvoicesFeatureEnabledForTenant { get; set; }

        [AppSettingKey(Category = "Features", Label = "Can Tenant download Invoice PDF?")]
        public bool CanTenantDownloadInvoicePDF { get; set; }

        [AppSettingKey(Category = "Features", Label = "Should show Co-Admin subscriptions To Tenants?")]
        public bool ShouldShowCoAdminSubscriptionsToTenants { get; set; }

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

        /// <summary>
        /// The last two switches carry a category but no Label, unlike every other switch in this
        /// class.
        /// </summary>
        [AppSettingKey(Category = "Features")]
        public bool AllowTenantsToPayViaStripe { get; set; }

        [AppSettingKey(Category = "Features")]
        public bool ShowOnlyAzureStackQuotaBlades { get; set; }

        /// <summary>
        /// Passes isMAS as false, the same as calling the two-argument form with false.
        /// </summary>
        public ProductFeaturesSettings(ISettingsReader sr) : base(sr, false)
        {
        }

        /// <summary>
        /// Lets the caller choose isMAS; what that flag changes is decided by the base class, not
        /// here.
        /// </summary>
        public ProductFeaturesSettings(ISettingsReader sr, bool isMAS) : base(sr, isMAS)
        {
        }

        /// <summary>
        /// Takes no reader, so every switch here is false, meaning every feature is off.
        /// </summary>
        public ProductFeaturesSettings()
        {

        }
    }
}
