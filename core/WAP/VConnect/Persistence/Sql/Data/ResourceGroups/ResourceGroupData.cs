/*
 * Entity row for a resource group, keyed by a database-generated Id and tied to a subscription,
 * with its provisioning status and timestamps, and its tags and VM configs as navigation
 * collections. The unique index IX_ResourceGroupSubscriptionId spans SubscriptionId and then Name,
 * so a name can occur only once per subscription.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups
{
    [Table("ResourceGroups")]
    public class ResourceGroupData : IResourceGroupData, IResourceGroupInfo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        [MaxLength(128)]
        [Index("IX_ResourceGroupSubscriptionId", 1, IsUnique = true)]
        public string SubscriptionId { get; set; }
        [MaxLength(1024)]
        [Index("IX_ResourceGroupSubscriptionId", 2, IsUnique = true)]
        public string Name { get; set; }
        public ResourceGroupProvisioningStatus ProvisioningStatus { get; set; }
        public DateTime? CreatedTime { get; set; }
        public DateTime? LastUpdatedTime { get; set; }
        public virtual ICollection<ResourceGroupTagData> Tags { get; set; }
        public virtual ICollection<SelbeLix.WAP.VConnect.Api.Data.VMConfigData> VMConfigs { get; set; }
        [ForeignKey("SubscriptionId")]
        public virtual SelbeLix.WAP.VConnect.Api.Data.SubscriptionData Subscription
        {
            get;
            set;
        }
        /// <summary>
        /// Row version token that the database changes on each write; Entity Framework uses it to
        /// detect concurrent edits.
        /// </summary>
        [Timestamp]

        public byte[] RowVersion { get; set; }
        public ResourceGroupData()
        {
            CreatedTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one does not stamp CreatedTime, so that value
        /// comes only from what DataMapper.Map sets.
        /// </summary>
        public ResourceGroupData(IResourceGroupData data)
        {
            DataMapper.Map(data, this);
        }
    }
}
