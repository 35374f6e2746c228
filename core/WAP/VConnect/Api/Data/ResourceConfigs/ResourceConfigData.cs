/*
 * Stores a provisioned resource's configuration together with its state and operation tracking,
 * keyed by an identity id and indexed by subscription. ResourceType and ConnectionType are stored
 * as enums, with string twins that parse text back in. Explicit interface members forward to those
 * same properties. The ResourceGroup setter only accepts a group from the resource's own
 * subscription. Instances can be filled from VSphere VM config data through DataMapper.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs
{
    [Table("ResourceConfigs")]
    public class ResourceConfigData :  DataWithCustomPropertiesBase, IResourceConfigData
    {
        private ResourceGroupData _resourceGroup;
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        [MaxLength(128), Index("IX_SubscriptionId", IsUnique = false)]
        public string SubscriptionId { get; set; }
        [MaxLength(100)]
        public string ResourceName { get; set; }        
        public ResourceConfigType ResourceType { get; set; }        
        /// <summary>
        /// Reading returns the enum name. Writing uses Enum.TryParse, so null or unparsable text
        /// leaves ResourceType at its old value instead of raising an error.
        /// </summary>
        public string ResourceTypeString
        {
            get
            {
                return ResourceType.ToString();
            }
            set
            {
                ResourceConfigType val;
                if(value != null && Enum.TryParse(value, out val))
                {
                    if(ResourceType != val)
                    {
                        ResourceType = val;
                    }
                }
            }

        }
        public DateTime CreateTime { get; set; }
        public DateTime LastConfigUpdatedTime { get; set; }

        public DateTime LastOperationTime { get; set; }

        public string LastOperationMessage { get; set; }

        public long LastOperationId { get; set; }
        public ResourceConfigState CurrentState { get; set; }
        public ResourceConfigState DesiredState { get; set; }
        public ResourceConfigOperationStatus OperationStatus { get; set; }
        public int ConnectionId { get; set; }
        public int UITemplateId { get; set; }
        public string UpdatedByUser { get; set; }
        public long ResourceGroupId { get; set; }
        [ForeignKey(nameof(ResourceGroupId))]
        public virtual ResourceGroupData ResourceGroup
        {
            get { return _resourceGroup; }            
            set
            {
                // The check compares against this object's current SubscriptionId exactly, with
                // case mattering, so set SubscriptionId before assigning the group. A group from
                // another subscription throws and leaves the previous group in place. For example,
                // SubscriptionId "abc" with a group whose SubscriptionId is "ABC" throws.
                if(value.SubscriptionId != this.SubscriptionId)
                {
                    throw new InvalidOperationException($"Resource Group '{value.Name} (Id: {value.Id})' with Subscription Id: '{value.SubscriptionId}' can not be assigned to Resource '{this.ResourceName} (Id: {this.Id})' with Subscription Id: '{this.SubscriptionId}' as they both belong to different subscriptions.");
                }
                _resourceGroup = value;
            }
        }
        public byte[] RowVersion { get; set; }
        public ConnectionTypeEnum ConnectionType { get; set; }

        /// <summary>
        /// Follows the same parse-and-ignore rules as ResourceTypeString, for ConnectionType.
        /// </summary>
        public string ConnectionTypeString
        {
            get
            {
                return ConnectionType.ToString();
            }
            set
            {
                ConnectionTypeEnum val;
                if (value != null && Enum.TryParse(value, out val))
                {
                    if (ConnectionType != val)
                    {
                        ConnectionType = val;
                    }
                }
            }
        }
        /// <summary>
        /// These explicit interface members read and write the same ResourceType and ConnectionType
        /// properties. They are marked NotMapped so they add no columns.
        /// </summary>
        [NotMapped]
        ResourceConfigType IResourceConfigData.ResourceType { get { return this.ResourceType; } set { this.ResourceType = value; } }

        [NotMapped]
        ConnectionTypeEnum IResourceConfigData.ConnectionType { get { return this.ConnectionType; } set { this.ConnectionType = value; } }

        public ResourceConfigData()
        {

        }

        public ResourceConfigData(IVSphereVMConfigData data)
            : this()
        {
            DataMapper.Map<IVSphereVMConfigData, ResourceConfigData>(data, this);
        }
    }
}
