using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.Operations.Common;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;
using System.Linq;
using System;

namespace SelbeLix.WAP.VConnect.Api.Data.Discovery
{
    /// <summary>
    /// Each row is one resource found by a discovery job; rows can outlive their job since
    /// DiscoveryJobId is nullable.
    /// </summary>
    [Table("DiscoveredResources")]
    public class DiscoveredResourceData : IDiscoveredResourceData
    {
        /// <summary>
        /// Primary Key
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// The foreign key DiscoveryJobId pointing to the primary key Id
        /// </summary>
        public long? DiscoveryJobId { get; set; }
        
        /// <summary>
        /// The date when the resource is discovered.
        /// </summary>
        public DateTime DiscoveredDate { get; set; }

        /// <summary>
        /// The name of the resource.
        /// </summary>
        [MaxLength(256)]
        public string ResourceName { get; set; }

        /// <summary>
        /// The resource type of the resource.
        /// </summary>
        public ResourceConfigType ResourceType { get; set; }

        /// <summary>
        /// The resource type in string.
        /// </summary>
        [MaxLength(128)]
        public string ResourceTypeString
        {
            // The string form always follows ResourceType, so reading it never yields anything but
            // an enum name.
            get
            {
                return this.ResourceType.ToString();
            }

            set
            {
                // An unparsable or null string leaves ResourceType unchanged instead of throwing,
                // so a bad stored value falls back to the enum's current value.
                ResourceConfigType resourceType;
                // The inequality check skips a write when the value is unchanged, so Entity
                // Framework sees no change to ResourceType from the string mapping alone.
                if (value != null && Enum.TryParse(value, out resourceType) && this.ResourceType != resourceType)
                {
                    this.ResourceType = resourceType;
                }
            }
        }

        /// <summary>
        /// The resource sub type of the resource (optional).
        /// </summary>
        [MaxLength(128)]
        public string ResourceSubType { get; set; }

        /// <summary>
        /// The resource sku of the resource (optional).
        /// </summary>
        [MaxLength(128)]
        public string ResourceSku { get; set; }

        /// <summary>
        /// The resource version of the resource (optional).
        /// </summary>
        [MaxLength(128)]
        public string ResourceVersion { get; set; }

        /// <summary>
        /// The location (optional).
        /// </summary>
        [MaxLength(128)]
        public string Location { get; set; }

        /// <summary>
        /// The name of the data center.
        /// </summary>
        [MaxLength(128)]
        public string Datacenter { get; set; }

        /// <summary>
        /// The name of the cluster.
        /// </summary>
        [MaxLength(128)]
        public string Cluster { get; set; }

        /// <summary>
        /// The tenant id (subscription id).
        /// </summary>
        [MaxLength(128)]
        public string TenantId { get; set; }

        /// <summary>
        /// The resource group name.
        /// </summary>
        [MaxLength(128)]
        public string ResourceGroup { get; set; }

        /// <summary>
        /// The discovered config name 1.
        /// </summary>
        [MaxLength(24)]
        public string Config1Name { get; set; }

        /// <summary>
        /// The discovered config 1.
        /// </summary>
        [MaxLength(64)]
        public string Config1 { get; set; }

        /// <summary>
        /// The discovered config name 2.
        /// </summary>
        [MaxLength(24)]
        public string Config2Name { get; set; }

        /// <summary>
        /// The discovered config 2.
        /// </summary>
        [MaxLength(64)]
        public string Config2 { get; set; }

        /// <summary>
        /// The discovered config name 3.
        /// </summary>
        [MaxLength(24)]
        public string Config3Name { get; set; }

        /// <summary>
        /// The discovered config 3.
        /// </summary>
        [MaxLength(64)]
        public string Config3 { get; set; }

        /// <summary>
        /// The discovered config name 4.
        /// </summary>
        [MaxLength(24)]
        public string Config4Name { get; set; }

        /// <summary>
        /// The discovered config 4.
        /// </summary>
        [MaxLength(64)]
        public string Config4 { get; set; }

        /// <summary>
        /// The discovered config name 5.
        /// </summary>
        [MaxLength(24)]
        public string Config5Name { get; set; }

        /// <summary>
        /// The discovered config 5.
        /// </summary>
        public string Config5 { get; set; }

        /// <summary>
        /// The discovered config name 6.
        /// </summary>
        [MaxLength(24)]
        public string Config6Name { get; set; }

        /// <summary>
        /// The discovered config 6.
        /// </summary>
        [MaxLength(64)]
        public string Config6 { get; set; }

        /// <summary>
        /// The discovered config name 7.
        /// </summary>
        [MaxLength(24)]
        public string Config7Name { get; set; }

        /// <summary>
        /// The discovered config 7.
        /// </summary>
        [MaxLength(64)]
        public string Config7 { get; set; }

        /// <summary>
        /// The discovered config name 8.
        /// </summary>
        [MaxLength(24)]
        public string Config8Name { get; set; }

        /// <summary>
        /// The discovered config 8.
        /// </summary>
        [MaxLength(64)]
        public string Config8 { get; set; }

        /// <summary>
        /// The discovered config name 9.
        /// </summary>
        [MaxLength(24)]
        public string Config9Name { get; set; }

        /// <summary>
        /// The discovered config 9.
        /// </summary>
        [MaxLength(64)]
        public string Config9 { get; set; }

        /// <summary>
        /// The discovered config name 10.
        /// </summary>
        [MaxLength(24)]
        public string Config10Name { get; set; }

        /// <summary>
        /// The discovered config 10.
        /// </summary>
        [MaxLength(64)]
        public string Config10 { get; set; }

        /// <summary>
        /// The source unique id.
        /// </summary>
        [MaxLength(450)]
        [Index("IX_SourceUniqueId ")]
        public string SourceUniqueId { get; set; }

        /// <summary>
        /// The source container.
        /// </summary>
        [MaxLength(2048)]
        public string SourceContainer { get; set; }

        /// <summary>
        /// The source path.
        /// </summary>
        [MaxLength(2048)]
        public string SourcePath { get; set; }

        /// <summary>
        /// The config state.
        /// </summary>
        public ResourceConfigState ConfigState { get; set; }

        /// <summary>
        /// The runtime state.
        /// </summary>
        public ResourceRuntimeState RuntimeState { get; set; }

        /// <summary>
        /// The platform connection id that the resource is discovered from.
        /// </summary>
        [Index("IX_PlatformConnectionId")]
        public int PlatformConnectionId { get; set; }

        /// <summary>
        /// The platform connection type that the resource is discovered from.
        /// </summary>
        [Index("IX_PlatformConnectionType")]
        public ConnectionTypeEnum PlatformConnectionType { get; set; }

        /// <summary>
        /// The platform type in string.
        /// </summary>
        [MaxLength(100)]
        public string PlatformConnectionTypeString
        {
            // Mirrors PlatformConnectionType as text, so the column stays readable even if enum
            // numbers shift.
            get
            {
                return this.PlatformConnectionType.ToString();
            }

            // Null or unknown names are ignored, leaving PlatformConnectionType as it was; only a
            // parsable, different name changes it.
            set
            {
                ConnectionTypeEnum platformType;
                if (value != null && Enum.TryParse(value, out platformType) && this.PlatformConnectionType != platformType)
                {
                    this.PlatformConnectionType = platformType;
                }
            }
        }

        /// <summary>
        /// A value here links the discovered resource to a managed one; null means it is not yet
        /// managed.
        /// </summary>
        public long? ManagedResourceId { get; set; }

        /// <summary>
        /// Gets or sets the DiscoveryJob
        /// </summary>
        /// <value>
        /// The DiscoveryJob
        /// </value>
        [ForeignKey("DiscoveryJobId")]
        public virtual DiscoveryJobData DiscoveryJob { get; set; }

        /// <summary>
        /// Raw payload kept as bytes; it is copied across by hand in the copying constructor rather
        /// than through DataMapper.
        /// </summary>
        public byte[] ResourceData { get; set; }

        /// <summary>
        /// Gets or sets the LinkedResources
        /// </summary>
        [InverseProperty("LinkedResource")]
        public virtual ICollection<DiscoveredLinkedResourceData> LinkedResources { get; set; }

        /// <summary>
        /// Nullable self-reference to the resource a discovery started from; a root resource leaves
        /// it null.
        /// </summary>
        public long? DiscoveryRootResourceId { get; set; }

        /// <summary>
        /// Points at the same table, so deleting a root can be blocked by rows that still reference
        /// it.
        /// </summary>
        [ForeignKey(nameof(DiscoveryRootResourceId))]
        public virtual DiscoveredResourceData DiscoveryRootResource { get; set; }

        /// <summary>
        /// DateTime's default (year 1) is below SQL Server datetime's lower bound, so
        /// DiscoveredDate starts at SqlDateTime.MinValue (1753-01-01) to keep an unset date
        /// insertable.
        /// </summary>
        public DiscoveredResourceData()
        {
            SqlDateTime minValue = SqlDateTime.MinValue;
            this.DiscoveredDate = minValue.Value;
        }

        /// <summary>
        /// Chains to the default constructor first so DiscoveredDate has a storable value even if
        /// the mapper does not set it.
        /// </summary>
        public DiscoveredResourceData(IDiscoveredResourceData data)
            : this()
        {
            // DataMapper copies the contract's members onto this entity; ResourceData is then
            // assigned explicitly.
            DataMapper.Map(data, this);

            this.ResourceData = data.ResourceData;
        }

        /// <summary>
        /// True exactly when ManagedResourceId holds a value.
        /// </summary>
        public bool IsManagedResource()
        {
            return this.ManagedResourceId.HasValue;
        }
    }
}
