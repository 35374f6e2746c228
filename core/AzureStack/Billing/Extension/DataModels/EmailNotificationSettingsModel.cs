/*
 * Holds SMTP and notification settings; port, SSL and authentication flags are strings that
 * nothing here parses or checks, and AdminEmailIds is one string whose format this class does not
 * define.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(EmailNotificationSettingsModel), "BillingExtension.DataModels")]
    public sealed class EmailNotificationSettingsModel
    {
        public string SMTPHost { get; set; }

        public string SMTPPort { get; set; }

        public string SMTPIsSSL { get; set; }

        public string SMTPUser { get; set; }

        public string SMTPPassword { get; set; }

        public string AdminEmailIds { get; set; }

        public string SMTPIsAuthenticate { get; set; }

        public string TenantPortalUrl { get; set; }
    }

}
