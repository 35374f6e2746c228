/*
 * Entity Framework row for an add-on attached to a subscription, carrying its name, admin, monthly
 * fee and lifecycle times, with IsDeleted set alongside DeletedTime. The unique index over
 * SubscriptionId, AddOnId and AddOnInstanceId allows each add-on instance once per subscription,
 * and a separate index on SubscriptionId serves per-subscription lookups. The Subscription
 * navigation joins on SubscriptionId and is exposed to ISubscriptionAddOnData as a read-only
 * ISubscriptionData.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.Billing.Common.Contracts;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("SubscriptionAddOns")]
    public class SubscriptionAddOnData : ISubscriptionAddOnData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [MaxLength(128)]
        [Index]
        [Index("IX_SubscriptionId_AddOnId_InstanceId", Order = 0, IsUnique = true)]
        public string SubscriptionId { get; set; }

        [MaxLength(128)]
        [Index("IX_SubscriptionId_AddOnId_InstanceId", Order = 1, IsUnique = true)]
        public string AddOnId { get; set; }

        [MaxLength(128)]
        [Index("IX_SubscriptionId_AddOnId_InstanceId", Order = 2, IsUnique = true)]
        public string AddOnInstanceId { get; set; }

        public bool IsDeleted { get; set; }

        [MaxLength(600)]
        public string AddOnName { get; set; }

        [MaxLength(128)]
        public string AdminId { get; set; }

        public decimal MonthlyAddOnFee { get; set; }

        public DateTime? AcquisitionTime { get; set; }

        public DateTime DeletedTime { get; set; }

        public DateTime CreatedTime { get; set; }


        // Navigation properties
        [JsonIgnore]
        [ForeignKey("SubscriptionId")]
        public virtual SubscriptionData Subscription { get; set; }

        ISubscriptionData ISubscriptionAddOnData.Subscription
        {
            get
            {
                return this.Subscription;
            }
        }

        /// <summary>
        /// All three times start at SqlDateTime.MinValue, the lowest value SQL Server's datetime
        /// type accepts, rather than DateTime's default, which lies below that range.
        /// </summary>
        public SubscriptionAddOnData()
        {
            AcquisitionTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            
            DeletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            
            CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }
    }
}
