/*
 * Plan setting keys held as string constants. They cover the co-admin billing tab, expiry and
 * warning dates, deletion timing, auto-renewal, email sending, VAC options and add-on deletion.
 * Each value equals its constant name except UsageAndBillingTabForCoAdminsPlanSettings.
 */
namespace SelbeLix.WAP.Billing.Common.Settings
{
    public static class PlanSettingsConstants
    {
        /// <summary>
        /// The value is "DisplayUsageAndBillingTabForCoAdmins", so look it up by that string.
        /// </summary>
        public const string UsageAndBillingTabForCoAdminsPlanSettings = "DisplayUsageAndBillingTabForCoAdmins";

        public const string ExpiryInDays = "ExpiryInDays";

        public const string WarningDate1 = "WarningDate1";
        public const string WarningDate2 = "WarningDate2";
        public const string WarningDaysBeforeDeletion = "WarningDaysBeforeDeletion";
        public const string DeleteAfterDays = "DeleteAfterDays";
        public const string IsAutoRenewable = "IsAutoRenewable";
        public const string ShouldSendEmail = "ShouldSendEmail";
        public const string VacBackupRepositoryName = "VacBackupRepositoryName";
        public const string VacUserQuota = "VacUserQuota";
        public const string VacMaxConcurrentTasks = "VacMaxConcurrentTasks";
        public const string VacBandwidth = "VacBandwidth";
        public const string EnableVac = "EnableVac";
        public const string VacWanAcceleration = "VacWanAcceleration";
        public const string IsAllowedToDeleteAddOn = "IsAllowedToDeleteAddOn";
    }
}
