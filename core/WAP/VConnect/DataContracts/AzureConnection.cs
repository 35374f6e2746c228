/*
 * An Azure platform connection: the subscription and AAD application details, default location,
 * operation templates folder and a networks string, on top of the shared connection base. It is
 * built either empty, with both timestamps set to the current UTC time, or from a stored
 * connection record. In that case the record's fields are mapped first, and then properties are
 * filled from its custom properties, read with the record's encrypted flag and the
 * platform-connections protect purpose. ConnectionType is fixed to Azure, and two connections
 * count as duplicates when their subscription GUIDs match.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.Azure;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class AzureConnection : PlatformConnectionImplBase
    {
        public string SubscriptionGuid { get; set; }

        public string AADApplicationId { get; set; }

        public string AADApplicationPassword { get; set; }

        public string AADSubscriptionTenantId { get; set; }

        public string DefaultLocation { get; set; }

        public string OperationTemplatesDirectory { get; set; }

        /// <summary>
        /// xml containing Network details for all locations
        /// </summary>
        public string Networks { get; set; }

        /// <summary>
        /// The getter always returns Azure and the setter discards any value, so mapping or
        /// deserialising a different type still leaves Azure.
        /// </summary>
        public override Public.Contracts.ConnectionTypeEnum ConnectionType
        {
            get { return SelbeLix.WAP.VConnect.Public.Contracts.ConnectionTypeEnum.Azure; }
            set
            {
            }
        }

        /// <summary>
        /// Timestamps default to the current UTC time. The data constructor chains here first, so
        /// mapping runs after these defaults are set.
        /// </summary>
        /// <summary>
        /// Same Azure subscription.
        /// </summary>
        public bool IsDuplicateConnection(AzureConnection other)
        {
            // Compares ordinally and ignores case, so GUID strings that differ only in letter case
            // match; two null GUIDs also count as equal, and a null other throws
            // NullReferenceException.
            return string.Equals(SubscriptionGuid, other.SubscriptionGuid, System.StringComparison.OrdinalIgnoreCase);
        }

        public AzureConnection()
        {
            this.CreatedTime = DateTime.UtcNow;
            this.LastUpdatedTime = DateTime.UtcNow;
        }

        public AzureConnection(IConnectionData data)
            : this()
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, 
                data.GetCustomProperties(data.IsEncrypted, VConnectConstants.ProtectPurpose.PlatformConnectionsProtectKey));
        }

        /// <summary>
        /// Networks starts as an empty list; AvailableNetworks is not set by the constructor and
        /// stays null until it is assigned.
        /// </summary>
        public class AzureConnectionNetworksIn
        {
            public int ConnectionId { get; set; }

            public List<AzureNetworkInfo> Networks { get; set; }

            public AzureConnectionNetworksIn()
            {
                this.Networks = new List<AzureNetworkInfo>();
            }

            public Public.Contracts.ConnectionTypeEnum ConnectionType { get; set; }

            public List<string> AvailableNetworks { get; set; }
        }
    }
}
