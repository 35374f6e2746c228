using System.Collections.Generic;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.DataContracts.Azure
{
    /// <summary>
    /// An Azure virtual network with its first subnet, as offered for a connection.
    /// </summary>
    public class AzureNetworkInfo : SelbeLix.WAP.VConnect.Public.Contracts.Provider.IResourceInfo
    {
        public string Name { get; set; }

        public string AddressSpace { get; set; }

        public string Subnets { get; set; }

        public string SubnetName { get; set; }

        public string Location { get; set; }

        public string Type { get; set; }

        public string Id { get; set; }

        public string ResourceGroupName { get; set; }

        /// <summary>
        /// The WAP tenant subscription and user a new network's resource group is tagged with.
        /// </summary>
        public string WAPSubscriptionId { get; set; }

        public string WAPUserId { get; set; }
    }

    /// <summary>
    /// The networks chosen for an Azure connection; stored as its "Networks" custom property.
    /// </summary>
    public class AzureNetworksInfo
    {
        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public List<AzureNetworkInfo> Networks { get; set; }

        public List<string> AvailableNetworks { get; set; }

        public AzureNetworksInfo()
        {
            this.Networks = new List<AzureNetworkInfo>();
        }
    }
}
