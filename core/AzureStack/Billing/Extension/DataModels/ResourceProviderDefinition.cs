/*
 * Describes a resource provider only by its list of resource types, each of which carries its own
 * location list.
 */
using System.Collections.Generic;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(ResourceProviderDefinition), "BillingExtension.DataModels")]
    public sealed class ResourceProviderDefinition
    {
        public IList<ProviderResourceType> resourceTypes { get; set; }
    }
}
