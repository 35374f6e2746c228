/*
 * Declares the "WHMCS" settings group as [AppSettingKey] string properties. One part holds the
 * portal connection and invoice options; the other holds the switch, timing and product list of
 * the sync-from job. Every value is text that its consumer must parse.
 */
namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// WHMCS billing-portal connection and sync switches (group "WHMCS"). Values stay text.
    /// </summary>
    public class WHMCSSettings : BillingSettings
    {
        [AppSettingKey(Category = GroupConstants.WHMCS)]
        public string Url { get; set; }

        [AppSettingKey(Category = GroupConstants.WHMCS)]
        public string UserName { get; set; }

        /// <summary>
        /// IsSensitiveData makes the generated UI show this value as a password field.
        /// </summary>
        [AppSettingKey(Category = GroupConstants.WHMCS, IsSensitiveData = true)]
        public string Password { get; set; }

        [AppSettingKey(Category = GroupConstants.WHMCS)]
        public string SyncToEnabled { get; set; }

        [AppSettingKey(Category = GroupConstants.WHMCS)]
        public string ShowBillingPortalLinkToTenant { get; set; }

        [AppSettingKey(Category = GroupConstants.WHMCS)]
        public string NextDueDayOnProductActivation { get; set; }

        [AppSettingKey(Category = GroupConstants.WHMCS)]
        public string IsUpdateInvoiceProductLineItemDescription { get; set; }

        // The sync-from job's switch, schedule and product list (WhmcsSyncFromProcessor).
        [AppSettingKey(Category = GroupConstants.WHMCS)]
        public string SyncFromEnabled { get; set; }
        /// <summary>
        /// Seconds are held as text, for example "300", so the job reading the value must convert
        /// it. The UI offers a text field, not a number field.
        /// </summary>
        [AppSettingKey(Category = GroupConstants.WHMCS)]
        public string PollingIntervalSeconds { get; set; }

        /// <summary>
        /// Like PollingIntervalSeconds, this is a count of seconds kept as text.
        /// </summary>
        [AppSettingKey(Category = GroupConstants.WHMCS)]
        public string ErrorBackoffIntervalSeconds { get; set; }

        [AppSettingKey(Category = GroupConstants.WHMCS)]
        public string IsMasterExpirationInSeconds { get; set; }

        [AppSettingKey(Category = GroupConstants.WHMCS)]
        public string ProductIdCSV { get; set; }

        /// <summary>
        /// Passes false as the base's second argument, the one NotificationsSettings calls isMAS.
        /// </summary>
        public WHMCSSettings(ISettingsReader sr) : base(sr, false)
        {
        }
    }
}
