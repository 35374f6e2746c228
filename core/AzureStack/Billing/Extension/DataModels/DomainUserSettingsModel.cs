/*
 * Portal model carrying a domain name together with a user name and password for that domain, all
 * as plain strings.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(DomainUserSettingsModel),
    "BillingExtension.DataModels")]
    public sealed class DomainUserSettingsModel
    {
        public string DomainName { get; set; }
        public string DomainUserName { get; set; }
        public string DomainUserPassword { get; set; }
    }
}
