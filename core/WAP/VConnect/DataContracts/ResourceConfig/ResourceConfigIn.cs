/*
 * Carries the fields for creating or updating a resource configuration: resource name and type,
 * subscription, connection id and type, resource group name, acting user and UI template id.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceConfig
{
    public class ResourceConfigIn
    {
        public string ResourceName { get; set; }

        public ResourceConfigType ResourceType { get; set; }

        public string SubscriptionId { get; set; }

        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public string ResourceGroupName { get; set; }

        public string CreatedOrUpdatedByUser { get; set; }

        public int UITemplateId { get; set; }
    }
}
