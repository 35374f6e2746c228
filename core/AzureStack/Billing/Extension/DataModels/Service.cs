/*
 * A service resource that inherits the key id and location, and adds a nested properties object.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(Service), "BillingExtension.DataModels", isDefaultType: true)]
    public sealed class Service : ResourceBase
    {
        public ServiceProperties properties { get; set; }
    }
}
