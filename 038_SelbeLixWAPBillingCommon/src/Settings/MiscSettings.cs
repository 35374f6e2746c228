using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// Unrelated switches spread over three categories: "InvoiceEmailNotification",
    /// "EmailNotification" and "GeneralTasksProcessor". Each is tagged with its own category.
    /// </summary>
    public class MiscSettings : BillingSettings
    {
        [AppSettingKey(Category = "InvoiceEmailNotification")]
        public bool IsEmailNotificationEnabledForInvoices { get; set; }

        [AppSettingKey(Category = "EmailNotification")]
        public bool ShouldSendEmailAlertForAgentServiceHealthStatus { get; set; }

        [AppSettingKey(Category = "EmailNotification")]
        public bool ShouldSendEmailAlertForJobProcessorHealthStatus { get; set; }

        [AppSettingKey(Category = "GeneralTasksProcessor")]
        public bool IsSyncingAzsSubscriptionsEnabled { get; set; }

        public MiscSettings(ISettingsReader sr) : base(sr, false)
        {
        }

        public MiscSettings(ISettingsReader sr, bool isMAS) : base(sr, isMAS)
        {
        }

        /// <summary>
        /// Takes no reader, so every switch stays false.
        /// </summary>
        public MiscSettings()
        {

        }
    }
}
