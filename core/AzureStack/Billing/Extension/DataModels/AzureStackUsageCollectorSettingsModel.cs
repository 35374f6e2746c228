/*
 * Portal model of the settings a usage collector needs to reach Azure Stack. It holds the admin
 * subscription, tenant, application id, certificate thumbprint, the admin ARM, authority and token
 * resource URLs, and the day and hour windows. All of these are kept as strings, including the two
 * counts.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(AzureStackUsageCollectorSettingsModel),
    "BillingExtension.DataModels")]
    public sealed class AzureStackUsageCollectorSettingsModel
    {
        public string AdminSubscriptionId { get; set; }
        public string TenantId { get; set; }
        public string ApplicationId { get; set; }
        public string CertificateThumbprint { get; set; }
        public string AzureStackAdminArmEndpointUrl { get; set; }
        public string AzureStackAuthorityEndpointUrl { get; set; }
        public string NumberOfDaysOfUsage { get; set; }
        public string NumberOfHoursOfNoUsage { get; set; }
        public string AzureStackTokenRequestResourceUrl { get; set; }
    }
}
