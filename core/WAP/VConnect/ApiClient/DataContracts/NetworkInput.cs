/*
 * Holds the fields for a network on a given connection: ids, names, resource group, connection
 * type, a create-mode flag, the acting user, and the resource config and network template ids.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class NetworkInput
    {
        public string Id { get; set; }

        public string NetworkName { get; set; }

        public string DisplayName { get; set; }

        public int ConnectionId { get; set; }

        public string ResourceGroupName { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public bool IsCreateMode { get; set; }

        public string CreatedOrUpdatedBy { get; set; }

        public long ResourceConfigId { get; set; }

        public int NetworkTemplateId { get; set; }
    }
}
