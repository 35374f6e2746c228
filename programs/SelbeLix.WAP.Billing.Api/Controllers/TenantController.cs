/*
 * Builds the feature set shown to a tenant. It starts from the features the license service
 * reports as enabled, then adds an approval setting, adds or removes features according to the
 * stored product feature and miscellaneous settings, and records whether to show the billing
 * portal link. The license service is created once in Init, and any exception during its creation
 * is discarded, which leaves the field null. The result is cached on the server for 600 seconds.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.Billing.Persistence.Sql;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class TenantController : BillingCommonApiController
    {
        /// <summary>
        /// Set once through Init in the constructor, and it stays null if ProductLicenseService
        /// construction throws.
        /// </summary>
        private ProductLicenseService licenseService = null;
        public TenantController()
        {
            this.Init();
        }

        private void Init()
        {
            // Returns early once the service exists, so construction is attempted only while the
            // field is null.
            if (this.licenseService != null)
            {
                return;
            }

            try
            {
                this.licenseService = new ProductLicenseService(false);
            }
            catch (Exception)
            {
            }
        }

        [HttpGet]
        [WebAPI.OutputCache.CacheOutput(ServerTimeSpan = 600)]
        public ProductFeatures GetEnabledFeatures(string subscriptionId, string userId)
        {
            using (ISelbeLixBillingRepository context = this.RepoFactory.Create())
            {
                // The license result is the base object, and the steps below change its Settings
                // and EnabledFeatures directly before it is returned.
                var features = this.licenseService.GetEnabledFeatures(context);

                var userProfile = context.GetTenantProfileByUserId(userId);
                // IsTenantApproved is added only for a profile that exists and is in the Approved
                // state; otherwise the key is left out rather than set to false.
                if (userProfile != null && userProfile.SignupState == TenantSignupStateEnum.Approved)
                {
                    features.Settings.Add("IsTenantApproved", true.ToString());
                }

                var productFeaturesSettings = RPSettingsService.GetAppSettings<ProductFeaturesSettings>(context, false);
                // When no product feature settings are stored, every adjustment in this block is
                // skipped, including the VAC removal and the usage-history flag.
                if (productFeaturesSettings != null)
                {
                    // The first four checks remove a licensed feature when its setting is off, and
                    // the next four add a feature when its setting is on.
                    if (!productFeaturesSettings.IsPaymentGatewayFeatureEnabled)
                    {
                        features.RemoveEnabledFeatureIfExists("PaymentGateway");
                    }

                    if (!productFeaturesSettings.IsUserProfileFeatureEnabled)
                    {
                        features.RemoveEnabledFeatureIfExists("UserProfile");
                    }

                    if (!productFeaturesSettings.IsCSPFeatureEnabled)
                    {
                        features.RemoveEnabledFeatureIfExists("CSPIntegration");
                    }

                    if (!productFeaturesSettings.IsNotificationsFeatureEnabledForTenant)
                    {
                        features.RemoveEnabledFeatureIfExists("Notifications");
                    }

                    if (productFeaturesSettings.IsInvoicesFeatureEnabledForTenant)
                    {
                        var invoiceFeature = new ProductFeature("TenantInvoice");
                        features.EnabledFeatures.Add(invoiceFeature);
                    }

                    if (productFeaturesSettings.ShouldShowCoAdminSubscriptionsToTenants)
                    {
                        var invoiceFeature = new ProductFeature("ShowCoAdminSubscriptionsToTenantsFeature");
                        features.EnabledFeatures.Add(invoiceFeature);
                    }

                    if (productFeaturesSettings.IsPricingCatalogFeatureEnabled)
                    {
                        var pricingCatalogFeature = new ProductFeature("PricingCatalog");
                        features.EnabledFeatures.Add(pricingCatalogFeature);
                    }

                    if (productFeaturesSettings.IsPromotionsFeatureEnabled)
                    {
                        // Add the Promotions feature to the list of enabled features for side menu
                        var promotionsFeature = new ProductFeature("Promotions");
                        features.EnabledFeatures.Add(promotionsFeature);
                    }

                    bool isVACServiceEnabled = false;
                    // VACIntegration is kept only when the license settings hold
                    // IsVacServiceEnabled and its value parses as true; if the key is missing, or
                    // if the parse fails, the false default passed in applies.
                    if (features.Settings.ContainsKey("IsVacServiceEnabled"))
                    {
                        isVACServiceEnabled = features.Settings["IsVacServiceEnabled"].TryParseBool(false);
                    }
                    if (!isVACServiceEnabled)
                    {
                        features.RemoveEnabledFeatureIfExists("VACIntegration");
                    }

                    // Add 'IsShowOnlyUsageHistory' to Menus for Tenant .will show only 'Usage History' under 'Subscription'
                    var isShowOnlyUsageHistory = context.GetAppSetting("MiscSettings", "IsShowOnlyUsageHistory").Value.TryParseBool();
                    if (isShowOnlyUsageHistory)
                    {
                        // Add the Usage History feature to the list of enabled features for side menu 
                        var usageHistoryFeature = new ProductFeature("IsShowOnlyUsageHistory");
                        features.EnabledFeatures.Add(usageHistoryFeature);
                    }
                }

                //IS the Billing Portal link to be send.
                var whmcsSettings = RPSettingsService.GetAppSettings<WhmcsSettings>(context, false);
                // True only when the settings exist and both the sync flag and the show-link flag
                // are set.
                var showBillingPortalSettings = whmcsSettings != null && whmcsSettings.SyncToEnabled && whmcsSettings.ShowBillingPortalLinkToTenant;

                // Added on every call, outside the product feature block, as the string form of
                // the bool.
                features.Settings.Add("ShowBillingPortalLinkToTenants", showBillingPortalSettings.ToString());

                return features;
            }
        }

    }
    
}
