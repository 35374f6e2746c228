/*
 * Holds three independent boolean switches for email notifications. One covers invoices under
 * category InvoiceEmailNotification, and two cover health-status alerts under EmailNotification.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class MiscSettings : BaseSettingsGroupModel
    {
        /// <summary>
        /// None of the three flags is marked mandatory.
        /// </summary>
        [AppSettingKey(Category = "InvoiceEmailNotification", Label = "Email Notification Enabled For Invoices")]
        public bool IsEmailNotificationEnabledForInvoices { get; set; }
        
        [AppSettingKey(Category = "EmailNotification", Label = "Email Alert For Agent Service Health Status")]
        public bool ShouldSendEmailAlertForAgentServiceHealthStatus { get; set; }

        [AppSettingKey(Category = "EmailNotification", Label = "Email Alert For Job Processor Health Status")]
        public bool ShouldSendEmailAlertForJobProcessorHealthStatus { get; set; }
    }
}
