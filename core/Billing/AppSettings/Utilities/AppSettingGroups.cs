/*
 * Gives code that reads or writes settings one shared spelling for every settings group name, so
 * the callers refer to these constants and do not retype literals. Because the fields are const,
 * their text is compiled into each assembly that uses them.
 */
namespace SelbeLix.Billing.AppSettings.Utilities
{
    /// <summary>
    /// Group names under which the application settings are stored. Each value is the name itself.
    /// </summary>
    public static class AppSettingGroups
    {
        /// <summary>
        /// The constants are listed alphabetically, and the order has no effect. Changing a value
        /// changes the group used from then on. Nothing here renames settings already stored under
        /// the old text, and assemblies built against the old value keep it until they are rebuilt.
        /// </summary>
        public const string AwsUsageRecordProcessor = "AwsUsageRecordProcessor";
        public const string AzureStackQuota = "AzureStackQuota";
        public const string AzureStackUsageRecordProcessor = "AzureStackUsageRecordProcessor";
        public const string AzureUsageRecordProcessor = "AzureUsageRecordProcessor";
        public const string CommvaultUsageRecordProcessor = "CommvaultUsageRecordProcessor";
        public const string Core = "Core";
        public const string Csp = "Csp";
        public const string CspLicenseLogProcessor = "CspLicenseLogProcessor";
        public const string CspUsageRecordProcessor = "CspUsageRecordProcessor";
        public const string CsvCustomSettings = "CsvCustomSettings";
        public const string DbMigration = "DbMigration";
        public const string EmailNotification = "EmailNotification";
        public const string Features = "Features";
        public const string GeneralTasksProcessor = "GeneralTasksProcessor";
        public const string InvoiceEmailNotification = "InvoiceEmailNotification";
        public const string InvoiceMonthlyDataGenerator = "InvoiceMonthlyDataGenerator";
        public const string InvoiceNotifier = "InvoiceNotifier";
        public const string InvoicePdf = "InvoicePdf";
        public const string LicenseDetails = "LicenseDetails";
        public const string LowCreditsChecker = "LowCreditsChecker";
        public const string MiscSettings = "MiscSettings";
        public const string Notifications = "Notifications";
        public const string PaymentGateway = "PaymentGateway";
        public const string PricingProfile = "PricingProfile";
        public const string TaxRate = "TaxRate";
        public const string TierDiscount = "TierDiscount";
        public const string UsageExtensions = "UsageExtensions";
        public const string UsageTracker = "UsageTracker";
        public const string UserProfile = "UserProfile";
        /// <summary>
        /// To add a group, add a constant here. Nothing in this class enumerates the groups, so no
        /// other list needs updating.
        /// </summary>
        public const string VacService = "VacService";
    }
}
