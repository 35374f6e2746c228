/*
 * Service name and integer status; through ResourceBase it also carries its own id and location.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(ServiceProperties), "BillingExtension.DataModels")]
    public sealed class ServiceProperties : ResourceBase
    {
        public string Name { get; set; }
        public int Status { get; set; }
    }
}
