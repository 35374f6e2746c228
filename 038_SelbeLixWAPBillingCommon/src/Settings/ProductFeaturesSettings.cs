using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// Feature switches, all bool and all tagged with the "Features" category.
    /// </summary>
    public class ProductFeaturesSettings : BillingSettings
    {
        [AppSettingKey(Category = "Features")]
        public bool IsPromotionsFeatureEnabled { get; set; }

        [AppSettingKey(Category = "Features")]
        public bool IsNotificationsFeatureEnabledForTenant { get; set; }

        [AppSettingKey(Category = "Features")]
        public bool IsInvoicesFeatureEnabledForTenant { get; set; }

        [AppSettingKey(Category = "Features")]
        public bool CanTenantDownloadInvoicePDF { get; set; }

        [AppSettingKey(Category = "Features")]
        public bool ShouldShowCoAdminSubscriptionsToTenants { get; set; }

        [AppSettingKey(Category = "Features")]
        public bool IsPricingCatalogFeatureEnabled { get; set; }

        [AppSettingKey(Category = "Features")]
        public bool IsInvokeSubscriptionCrudTemplates { get; set; }

        [AppSettingKey(Category = "Features")]
        public bool IsPaymentGatewayFeatureEnabled { get; set; }

        [AppSettingKey(Category = "Features")]
        public bool IsUserProfileFeatureEnabled { get; set; }

        [AppSettingKey(Category = "Features")]
        public bool IsCSPFeatureEnabled { get; set; }

        [AppSettingKey(Category = "Features")]
        public bool AllowTenantsToPayViaStripe { get; set; }

        [AppSettingKey(Category = "Features")]
        public bool ShowOnlyAzureStackQuotaBlades { get; set; }

        public ProductFeaturesSettings(ISettingsReader sr) : base(sr, false)
        {
        }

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
