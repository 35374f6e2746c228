/*
 * Gathers boolean switches from three categories into one settings group: invoice email
 * notifications, health-status email alerts for the agent service and the job processor, and
 * syncing of Azs subscriptions. It implements ISettingsGroupModel and forwards its reader
 * constructors to BillingSettings.
 */
using SelbeLix.Billing.AppSettings;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    public class MiscSettings : BillingSettings, ISettingsGroupModel
    {
        [AppSettingKey(Category = "InvoiceEmailNotification", Label = "Email Notification Enabled For Invoices")]
        public bool IsEmailNotificationEnabledForInvoices { get; set; }

        [AppSettingKey(Category = "EmailNotification", Label = "Email Alert For Agent Service Health Status")]
        public bool ShouldSendEmailAlertForAgentServiceHealthStatus { get; set; }

        [AppSettingKey(Category = "EmailNotification", Label = "Email Alert For Job Processor Health Status")]
        public bool ShouldSendEmailAlertForJobProcessorHealthStatus { get; set; }

        /// <summary>
        /// Unlike the other three properties, this switch has no Label.
        /// </summary>
        [AppSettingKey(Category = "GeneralTasksProcessor")]
        public bool IsSyncingAzsSubscriptionsEnabled { get; set; }

        public MiscSettings(ISettingsReader sr) : base(sr, false)
        {
        }

        public MiscSettings(ISettingsReader sr, bool isMAS) : base(sr, isMAS)
        {
        }

        public MiscSettings()
        {

        }
    }
}
