/*
 * Holds the setting keys used when settings are seeded, as string constants, so the code that
 * writes a setting and the code that reads it share one spelling. Only the key text lives here.
 * Which group from AppSettingGroups a key is stored under is not recorded in this class and is
 * chosen by whoever uses the key. As with any const, the value is compiled into each assembly that
 * uses it.
 */
namespace SelbeLix.Billing.AppSettings.Utilities
{
    /// <summary>
    /// Keys of the application settings that the seeder writes. Each value is the name itself.
    /// </summary>
    public static class AppSettingKeys
    {
        /// <summary>
        /// Changing a value changes the key used from then on. Settings already stored under the
        /// old text are not renamed by anything here, and callers built earlier keep the old text
        /// until they are rebuilt. Keys that sound like credentials are only names, and their
        /// values are supplied elsewhere.
        /// </summary>
        public const string AadAppId = "AadAppId";
        public const string AadAppPassword = "AadAppPassword";
        public const string AadPassword = "AadPassword";
        public const string AadUsername = "AadUsername";
        public const string AdminSubscriptionId = "AdminSubscriptionId";
        public const string ApplicationId = "ApplicationId";
        public const string AutoAuthKey = "AutoAuthKey";
        public const string AzureStackAdminArmEndpointUrl = "AzureStackAdminArmEndpointUrl";
        public const string AzureStackAuthorityEndpointUrl = "AzureStackAuthorityEndpointUrl";
        public const string AzureStackQuotaCriticalThreshold = "AzureStackQuotaCriticalThreshold";
        public const string AzureStackQuotaWarningThreshold = "AzureStackQuotaWarningThreshold";
        public const string AzureStackTokenRequestResourceUrl = "AzureStackTokenRequestResourceUrl";
        public const string AzureSubscriptionId = "AzureSubscriptionId";
        /// <summary>
        /// AzureSubscriptionIdCsv and AzureSubscriptionId are distinct strings, so they name two
        /// separate settings, even though one name extends the other.
        /// </summary>
        public const string AzureSubscriptionIdCsv = "AzureSubscriptionIdCsv";
        public const string AzureTenantId = "AzureTenantId";
        public const string CatchupHoursForRawUsage = "CatchupHoursForRawUsage";
        public const string CertificateThumbprint = "CertificateThumbprint";
        public const string CommonDomain = "CommonDomain";
        public const string CommvaultEndpointUrl = "CommvaultEndpointUrl";
        public const string CommvaultPassword = "CommvaultPassword";
        public const string CommvaultUser = "CommvaultUser";
        public const string CustomerId = "CustomerId";
        public const string DailyUsageCatchupDays = "DailyUsageCatchupDays";
        public const string HideTaxInUI = "HideTaxInUI";
        /// <summary>
        /// Names starting with Is, Show or ending in Enabled read like flags, and the names ending
        /// in Count, Days, Hours or Minutes read like numbers. This class stores only the key text
        /// and does not constrain or parse the value stored under a key.
        /// </summary>
        public const string IsLastProcessedIdUpdatedForAggregators = "IsLastProcessedIdUpdatedForAggregators";
        public const string IsPromotionsFeatureEnabled = "IsPromotionsFeatureEnabled";
        public const string IsVmSummaryCsvDownloadable = "IsVmSummaryCsvDownloadable";
        public const string LicenseExpiryInDays = "LicenseExpiryInDays";
        public const string MaximumPurchaseLimitForAddOnAtAnInstance = "MaximumPurchaseLimitForAddOnAtAnInstance";
        public const string NumberOfDaysOfUsage = "NumberOfDaysOfUsage";
        public const string NumberOfHoursOfNoUsage = "NumberOfHoursOfNoUsage";
        public const string PriceCatalogsTheme = "PriceCatalogsTheme";
        public const string PriceCatalogsViewOptions = "PriceCatalogsViewOptions";
        public const string RecordTypesPerExtensionCount = "RecordTypesPerExtensionCount";
        public const string ResourceUrl = "ResourceUrl";
        public const string ResourceUtilizationReportMaxCount = "ResourceUtilizationReportMaxCount";
        public const string RetentionPeriodForDeployments = "RetentionPeriodForDeployments";
        public const string ShowEstimatedTotalBillInOverviewTab = "ShowEstimatedTotalBillInOverviewTab";
        public const string ShowOnlyAzureStackQuotaBlades = "ShowOnlyAzureStackQuotaBlades";
        public const string ShowOverviewTileText = "ShowOverviewTileText";
        public const string ShowRemainingDaysInOverviewTile = "ShowRemainingDaysInOverviewTile";
        public const string TenantAuthority = "TenantAuthority";
        public const string TenantId = "TenantId";
        public const string TenantLoginUrl = "TenantLoginUrl";
        public const string TenantOverviewTileText = "TenantOverviewTileText";
        public const string UsageExtensionsCount = "UsageExtensionsCount";
        public const string UsageTrackerEnabled = "UsageTrackerEnabled";
        public const string UsageTrackerUploadIntervalMinutes = "UsageTrackerUploadIntervalMinutes";
    }
}
