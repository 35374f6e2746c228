/*
 * Portal model of three on/off settings: email notification for invoices, and email alerts for
 * agent service health and job processor health.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(MiscSettingsModel),
    "BillingExtension.DataModels")]
    public sealed class MiscSettingsModel
    {
        public bool IsEmailNotificationEnabledForInvoices { get; set; }
        public bool ShouldSendEmailAlertForAgentServiceHealthStatus { get; set; }
        public bool ShouldSendEmailAlertForJobProcessorHealthStatus { get; set; }
    }

}
