/*
 * Base output for a virtual network, extended by SpfVirtualNetworkOut and
 * VCenterVirtualNetworkOut; it carries connection, subscription, resource group, user and config
 * status.
 */
using System;
using System.ComponentModel;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class VirtualNetworkOut
    {
        public long Id { get; set; }

        /// <summary>
        /// Read-only views: Id 15 gives id "15", DisplayName mirrors NetworkName, and Type always
        /// returns "NetworkDetails".
        /// </summary>
        public string id { get { return Id.ToString(); } }

        public string DisplayName { get { return NetworkName; } }

        public string NetworkName { get; set; }

        public string NetworkType { get; set; }

        public string Type { get { return "NetworkDetails"; } }

        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public string SubscriptionId { get; set; }

        public string SubscriptionName { get; set; }

        public ResourceConfigOperationStatus ConfigStatus { get; set; }

        public string ResourceGroupName { get; set; }

        public string UserId { get; set; }
    }
}
