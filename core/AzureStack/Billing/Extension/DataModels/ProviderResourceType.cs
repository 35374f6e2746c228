/*
 * Pairs a resource type name with a list of location strings; resource provider definitions
 * collect these in their resourceTypes list.
 */
using System.Collections.Generic;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(ProviderResourceType), "BillingExtension.DataModels")]
    public sealed class ProviderResourceType
    {
        public string resourceType { get; set; }
        public IList<string> locations { get; set; }
    }
}
