/*
 * Holds the strings that name the component a log line came from. Every member is a public const
 * string, so its value is copied into each referencing assembly at compile time, and a changed
 * value reaches a caller only after that caller is rebuilt. SourcePrefix and Core are the only
 * values that carry the shared prefix text. Every other value is a bare component name.
 */
namespace SelbeLix.WAP.Billing.Common
{
    //
    // Following constants defines the source names used for identifying the source of the log entry.
    //
    public static class LogSourceConstants
    {
        #region Constants

        /// <summary>
        /// Common prefix for all the sources.
        /// </summary>
        public const string SourcePrefix = "SelbeLix.WAP.Billing";

        /// <summary>
        /// Written as a literal equal to SourcePrefix followed by ".Core", so editing SourcePrefix
        /// leaves this value unchanged.
        /// </summary>
        public const string Core = "SelbeLix.WAP.Billing.Core";

        /// <summary>
        /// From here on each value spells out its own constant's name with no prefix, and renaming
        /// a constant does not change the text it supplies.
        /// </summary>
        public const string BillingDbContext = "BillingDbContext";

        public const string CspDbContext = "CspDbContext";

        public const string Service = "Service";

        public const string DBSeeder = "DBSeeder";

        public const string CspDBSeeder = "CspDBSeeder";

        /// <summary>
        /// This value is also the leading text of CspDbContext, CspDBSeeder, CspUsageProcessor and
        /// CspLicenseLogProcessor, so matching on the start of a source name cannot tell these
        /// apart.
        /// </summary>
        public const string Csp = "Csp";

        public const string RPSettingsService = "RPSettingsService";
            
        public const string BillingLicenseManager = "BillingLicenseManager";
        
        public const string UsageAggregatorMain = "UsageAggregatorMain";

        public const string BillingExecutionContext = "BillingExecutionContext";

        public const string CspUsageProcessor = "CspUsageProcessor";

        public const string AwsUsageProcessor = "AwsUsageProcessor";

        public const string AzureStackUsageProcessor = "AzureStackUsageProcessor";

        public const string AzureStackQuotaCollector = "AzureStackQuotaCollector";

        public const string AzureStackQuotaDailyAggregator = "AzureStackQuotaDailyAggregator";

        public const string AzureStackQuotaMonthlyAggregator = "AzureStackQuotaMonthlyAggregator";

        public const string AzureStackUsageReader = "AzureStackUsageReader";

        public const string AzureUsageProcessor = "AzureUsageProcessor";

        public const string InvoiceProcessor = "InvoiceProcessor";

        public const string FtpPushInvoiceProcessor = "FtpPushInvoiceProcessor";

        public const string InvoiceNotificationProcessor = "InvoiceNotificationProcessor";

        public const string LowCreditsChecker = "LowCreditsChecker";
        
        public const string BillingHourlyRecordsPersistor = "BillingHourlyRecordsPersistor";

        public const string RawUsageProcessor = "RawUsageProcessor";

        public const string UsageExtensionsProcessor = "UsageExtensionsProcessor";

        public const string UsageRecordProcessor = "UsageRecordProcessor";

        public const string UsageEventsProcessor = "UsageEventsProcessor";

        public const string PricingDataMatchFinder = "PricingDataMatchFinder";

        public const string AgentCommandProcessor = "AgentCommandProcessor";

        public const string UserProfileChecker = "UserProfileChecker";

        public const string GeneralTasksProcessor = "GeneralTasksProcessor";

        public const string MinimumMonthlyFeeAggregator = "MinimumMonthlyFeeAggregator";
        
        public const string UserInvoiceAggregator = "UserInvoiceAggregator";

        public const string HourlyRecordsGenerator = "HourlyRecordsGenerator";

        public const string CspLicenseLogProcessor = "CspLicenseLogProcessor";

        public const string AddOnRequestSyncProcessor = "AddOnRequestSyncProcessor";

        public const string TrisulSubscriptionEventProcessor = "TrisulSubscriptionEventProcessor";

        public const string SubscriptionStateProcessor = "SubscriptionStateProcessor";

        public const string VacProcessor = "VacProcessor";

        public const string ResourceUtilizationProcessor = "ResourceUtilizationProcessor";

        public const string CommvaultUsageRecordProcessor = "CommvaultUsageRecordProcessor";

        public const string VConnectUsageCollector = "VConnectUsageCollector";

        public const string BillingEventsProcessor = "BillingEventsProcessor";

        /// <summary>
        /// No two values in this class are equal, so each source stays distinguishable; a new
        /// constant needs a value not already used here.
        /// </summary>
        public const string DailyTenantCostReportGenerator = "DailyTenantCostReportGenerator";
        #endregion

        /// <summary>
        /// Placed after the Constants region closes, but a region only affects editor folding, so
        /// this is an ordinary constant like the rest.
        /// </summary>
        public const string PricingCatalogService = "PricingCatalogService";
    }
}
