/*
 * Settings group names held as string constants, one for each area such as core, invoices,
 * payments, CSP, VAC and the per-cloud usage record processors. Because each is const, its value
 * is copied into every assembly that uses it, so a change only reaches code that is rebuilt.
 * Several values differ from their constant names, so stored settings must be matched by value.
 */
namespace SelbeLix.WAP.Billing.Common.Settings
{
    public static class GroupConstants {
        public const string Core = "Core";
        public const string UsageProcessor = "UsageProcessor";
        public const string TaxRate = "TaxRate";
        public const string WHMCS = "WHMCS";
        public const string FtpPushInvoice = "FtpPushInvoice";
        public const string Notifications = "Notifications";
        /// <summary>
        /// The value is "InvoicePdf", not the constant's name; InvoicePDFSettings is a separate
        /// group, "InvoicePdfSettings".
        /// </summary>
        public const string InvoicePDFGen = "InvoicePdf";
        /// <summary>
        /// The value drops the Settings suffix and is "InvoiceNotifier".
        /// </summary>
        public const string InvoiceNotifierSettings = "InvoiceNotifier";
        public const string InvoicePDFSettings = "InvoicePdfSettings";
        public const string BillingMonthlyAggregator = "BillingMonthlyAggregator";
        public const string Features = "Features";
        public const string PricingCatalog = "PricingCatalog";
        public const string UserProfile = "UserProfile";
        public const string PaymentGateway = "PaymentGateway";
        public const string GeneralTasksProcessor = "GeneralTasksProcessor";
        public const string SpfServer = "SpfServer";
        public const string LowCreditsChecker = "LowCreditsChecker";
        /// <summary>
        /// The value is "Csp", cased differently from ReportsConstants.CSP, which is "CSP".
        /// </summary>
        public const string CSP = "Csp";
        public const string CsvCustomSettings = "CsvCustomSettings";
        public const string AddOnRequestSyncProcessor = "AddOnRequestSyncProcessor";
        public const string MonthlyFixedFee = "MonthlyFixedFee";
        public const string InvoiceMonthlyDataGenerator = "InvoiceMonthlyDataGenerator";
        public const string InvoiceEmailNotification = "InvoiceEmailNotification";
        public const string EmailNotification = "EmailNotification";
        public const string DbMigration = "DbMigration";
        public const string LicenseDetails = "LicenseDetails";
        public const string UsageExtensions = "UsageExtensions";
        public const string HybrSettings = "HybrSettings";
        public const string VConnectAPI = "VConnectAPI";
        public const string PricingProfile = "PricingProfile"; 
        public const string TierDiscount = "TierDiscount";
        /// <summary>
        /// The value is "VacService", not "VAC".
        /// </summary>
        public const string VAC = "VacService";
        public const string CommvaultUsageRecordProcessor = "CommvaultUsageRecordProcessor";
        /// <summary>
        /// Misc, Additional and Agent carry a Settings suffix only in their values.
        /// </summary>
        public const string Misc = "MiscSettings";
        public const string Additional = "AdditionalSettings";

        public const string Agent = "AgentSettings";
        public const string UsageTracker = "UsageTracker";
        public const string AzureStackUsageRecordProcessor = "AzureStackUsageRecordProcessor";
        public const string AzureUsageRecordProcessor = "AzureUsageRecordProcessor";
        public const string CspUsageRecordProcessor = "CspUsageRecordProcessor";
        public const string CspLicenseLogProcessor = "CspLicenseLogProcessor";
        public const string AwsUsageRecordProcessor = "AwsUsageRecordProcessor";

        /// <summary>
        /// AzureStackQuota is a group of its own, apart from AzureStackUsageRecordProcessor.
        /// </summary>
        public const string AzureStackQuota = "AzureStackQuota";


    }
}
