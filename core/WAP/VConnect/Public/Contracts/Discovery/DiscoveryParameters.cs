/*
 * Two plain settings classes with public get/set properties and no logic: one holds storage
 * account and container values, the other holds network, subnet and security group values.
 */
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    public class StorageParameters
    {
        public string ResourceGroup { get; set; }
        public string Location { get; set; }
        public string StorageAccountName { get; set; }
        public string StorageAccountKind { get; set; }
        public string SkuName { get; set; }
        public string AccessTier { get; set; }
        public string ContainerName { get; set; }

    }

    public class NetworkParameters
    {
        public string NetworkName { get; set; }
        public string NetworkResourceGroup { get; set; }
        /// <summary>
        /// When unset, both flags default to false and the strings to null, and nothing here checks
        /// that the matching names are filled.
        /// </summary>
        public bool UseExistingNetwork { get; set; }
        public string AddressSpace { get; set; }
        public string SubnetName { get; set; }
        public string SubnetAddressRange { get; set; }
        public string NetworkSecurityGroupName { get; set; }
        public string NSGResourceGroup { get; set; }
        public bool UseExistingNetworkSecurityGroup { get; set; }
        public string InboundPortsJson { get; set; }

    }
}
