/*
 * Builds the relative URLs for admin calls by appending fixed segments to a registered base path.
 * Every URL property is computed on each read from RegisteredPath, so changing RegisteredPath
 * after construction changes all URLs at once without rebuilding anything. Settings endpoints sit
 * one level deeper, under SettingsBaseUrl, while the other endpoints sit directly under
 * RegisteredPath. ServiceName is stored alongside but takes no part in building any URL here.
 */
namespace SelbeLix.WAP.Billing.ApiClient.Admin
{
    public class AdminRequestUrls
    {
        public string ServiceName { get; set; }
        /// <summary>
        /// Base for every URL below. No separator is added before it, and a null value concatenates
        /// as empty, so null yields URLs such as "/subscriptions". A trailing slash is not trimmed,
        /// so "admin/" gives "admin//subscriptions".
        /// </summary>
        public string RegisteredPath { get; set; }

        /// <summary>
        /// Lowercase segment. AdminSubscriptionsUri further down uses "/Subscriptions" with a
        /// capital S, so the two produce different strings from the same base.
        /// </summary>
        public string AdminSubscriptionsUrl { get { return RegisteredPath + "/subscriptions"; } }

        /// <summary>
        /// Shared prefix for the settings actions that follow. With RegisteredPath "admin" it is
        /// "admin/settings", and GetRPDBSettingsUrl then becomes "admin/settings/GetRPDBSettings".
        /// </summary>
        public string SettingsBaseUrl { get { return RegisteredPath + "/settings"; } }
        public string GetRPDBSettingsUrl { get { return SettingsBaseUrl + "/GetRPDBSettings"; } }
        public string UpdateRPDBSettingsUrl { get { return SettingsBaseUrl + "/UpdateRPDBSettings"; } }
        public string UpgradeRPDBUrl { get { return SettingsBaseUrl + "/UpgradeRPDB"; } }
        public string GetUsageAndBillingSettingsUrl { get { return SettingsBaseUrl + "/GetUsageAndBillingSettings"; } }
        public string UpdateUsageAndBillingSettingsUrl { get { return SettingsBaseUrl + "/UpdateUsageAndBillingSettings"; } }
        public string GetDynamicUISettingsUrl { get { return SettingsBaseUrl + "/GetDynamicUISettings"; } }
        public string GetAdminSettingsGroupUrl { get { return SettingsBaseUrl + "/GetAdminSettingsGroup"; } }
        public string UpdateProductFeaturesSettingsUrl { get { return SettingsBaseUrl + "/UpdateProductFeaturesSettings"; } }
        public string UpdateInvoicePdfSettingsUrl { get { return SettingsBaseUrl + "/UpdateInvoicePdfSettings"; } }
        public string UpdateNotificationsSettingsUrl { get { return SettingsBaseUrl + "/UpdateNotificationsSettings"; } }
        public string UpdateCspSettingsUrl { get { return SettingsBaseUrl + "/UpdateCspSettings"; } }
        public string UpdateStripeSettingsUrl { get { return SettingsBaseUrl + "/UpdateStripeSettings"; } }
        public string UpdateDomainUserSettingsUrl { get { return SettingsBaseUrl + "/UpdateDomainUserSettings"; } }
        public string UpdateMiscSettingsUrl { get { return SettingsBaseUrl + "/UpdateMiscSettings"; } }
        public string UpdateAzureStackUsageCollectorSettingsUrl { get { return SettingsBaseUrl + "/UpdateAzureStackUsageCollectorSettings"; } }
        public string UpdateCspUsageRecordProcessorSettingsUrl { get { return SettingsBaseUrl + "/UpdateCspUsageRecordProcessorSettings"; } }

        /// <summary>
        /// Settings-group and app-setting actions, also built on SettingsBaseUrl rather than
        /// directly on RegisteredPath.
        /// </summary>
        public string GetSettingGroupsUrl { get { return SettingsBaseUrl + "/GetSettingGroups"; } }
        public string GetSettingGroupEntityUrl { get { return SettingsBaseUrl + "/GetSettingGroupEntity"; } }
        public string SaveSettingsGroupUrl { get { return SettingsBaseUrl + "/SaveSettingsGroup"; } }
        public string AddAppSettingUrl { get { return SettingsBaseUrl + "/AddAppSetting"; } }
        public string GetAdditionalSettingsUrl { get { return SettingsBaseUrl + "/GetAdditionalSettings"; } }
        public string UpdateAdditionalSettingsUrl { get { return SettingsBaseUrl + "/UpdateAdditionalSettings"; } }

        /// <summary>
        /// From here on, each resource URL is one segment below RegisteredPath, e.g.
        /// "admin/PlanAddOnPricing" for base "admin". Segment casing varies and is kept exactly as
        /// written.
        /// </summary>
        public string AdminPlanAddOnPricingUri { get { return RegisteredPath + "/PlanAddOnPricing"; } }
        public string AdminPricingProfileUri { get { return RegisteredPath + "/PricingProfile"; } }
        public string AdminBasePricingProfileMappingUri { get { return RegisteredPath + "/BasePricingProfileMapping"; } }
        public string AdminExclusiveSubscriptionCreditsUri { get { return RegisteredPath + "/ExclusiveSubscriptionCredits"; } }
        public string AdminMeteredPricingUri { get { return RegisteredPath + "/MeteredPricing"; } }
        public string AdminUserCreditsUri { get { return RegisteredPath + "/UserCredits"; } }
        public string AdminResourceCreditsUri { get { return RegisteredPath + "/ResourceCredits"; } }
        public string AdminBillingUsageUri { get { return RegisteredPath + "/AdminBillingUsage"; } }
        public string AdminInvoicesUri { get { return RegisteredPath + "/Invoice"; } }
        public string AdminUserProfileUri { get { return RegisteredPath + "/UserProfile"; } }
        public string AdminCspUri { get { return RegisteredPath + "/AdminCsp"; } }
        public string AdminNotificationsUri { get { return RegisteredPath + "/Notifications"; } }
        public string AdminSubscriptionsUri { get { return RegisteredPath + "/Subscriptions"; } }
        public string AdminCustomUsageCollectorUri { get { return RegisteredPath + "/CustomUsageCollector"; } }
        /// <summary>
        /// Lowercase segments, unlike most neighbours in this group.
        /// </summary>
        public string AdminDeploymentsUri { get { return RegisteredPath + "/deployments"; } }
        public string LicenseUrl { get { return RegisteredPath + "/license"; } }
        public string AgentUrl { get { return RegisteredPath + "/agent"; } }
        public string PaymentsUrl { get { return RegisteredPath + "/Payments"; } }
        public string ConfigUrl { get { return RegisteredPath + "/Config"; } }
        public string ReportsUri { get { return RegisteredPath + "/Reports"; } }
        
        /// <summary>
        /// Further top-level resources, built the same way from RegisteredPath.
        /// </summary>
        public string AdminVacUri { get { return RegisteredPath + "/AdminVac"; } }
        public string BillingQuotaUri { get { return RegisteredPath + "/BillingQuota"; } }
        public string SubscriptionMapperUri { get { return RegisteredPath + "/SubscriptionMapper"; } }
        public string DailyTenantCostReportUri { get { return RegisteredPath + "/DailyTenantCostReport"; } }
        public string BillingProfileUri { get { return RegisteredPath + "/BillingProfile"; } }

        /// <summary>
        /// Stores both values as given, with no validation or trimming. Nothing is derived here
        /// because every URL is computed on read.
        /// </summary>
        public AdminRequestUrls(string serviceName, string registeredPath)
        {
            ServiceName = serviceName;
            RegisteredPath = registeredPath;
        }
    }
}
