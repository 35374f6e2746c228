/*
 * Describes one Azure platform connection for API output. It adds Azure settings such as
 * subscription, tenant, default location and networks to the shared connection fields of
 * PlatformConnectionImplBase. The lowercase id, name and displayName properties are read from
 * ConnectionId and ConnectionName, and ConnectionType stays Azure whatever a mapper writes.
 * Instances are built blank, from stored connection data, or from an AzureConnection.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;


namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class AzureConnectionOut : PlatformConnectionImplBase
    {
        public string Type
        {
            get
            {
                return "AzureConnection";
            }
        }
        public string id
        {
            get
            {
                // Gives the numeric ConnectionId as text, so 12 becomes "12"; name returns this
                // same string.
                return ConnectionId.ToString();
            }
        }
        public string name
        {
            get
            {
                return id;
            }
        }
        public string displayName
        {
            get
            {
                return ConnectionName;
            }
        }

        public string SubscriptionGuid { get; set; }
        public string AADApplicationId { get; set; }
        public string AADSubscriptionTenantId { get; set; }
        public string DefaultLocation { get; set; }
        public string OperationTemplatesDirectory { get; set; }
        public string FriendlyName { get; set; }
        public List<AzureNetworkInfo> Networks { get; set; }

        public override ConnectionTypeEnum ConnectionType
        {
            get
            {
                return ConnectionTypeEnum.Azure;
            }
            // The setter throws the value away, so mapping from stored data cannot change the type
            // from Azure.
            set
            {
                // ignore
            }
        }

        public AzureConnectionOut()
            : base()
        {
            // Only this constructor stamps both timestamps with the UTC time. The other
            // constructors call base() directly, so their timestamps come from the mapped source.
            CreatedTime = DateTime.UtcNow;
            LastUpdatedTime = DateTime.UtcNow;
        }

        public AzureConnectionOut(IConnectionData data)
            : base()
        {
            DataMapper.Map<IConnectionData, AzureConnectionOut>(data, this);                        
            // Custom properties are read using the record's IsEncrypted flag and the protect key
            // name. They are filled onto the Azure-specific properties after the common fields are
            // mapped.
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }

        public AzureConnectionOut(AzureConnection data)
            : base()
        {
            DataMapper.Map<AzureConnection, AzureConnectionOut>(data, this); ;
        }
    }
}
