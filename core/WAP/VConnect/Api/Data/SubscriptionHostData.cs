/*
 * Assigns a host connection to a subscription in SubscriptionHosts and records the
 * RPReservedMemoryMB and RPReservedCpuMHZ figures. SubscriptionId and VSphereConnectionId are both
 * required foreign keys, to SubscriptionData and VSphereConnectionData.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("SubscriptionHosts")]
    public class SubscriptionHostData : ISubscriptionHostData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [Required]
        public string SubscriptionId { get; set; }

        [ForeignKey("SubscriptionId")]
        public virtual SubscriptionData Subscription { get; set; }

        [Required]
        public int VSphereConnectionId { get; set; }

        [ForeignKey("VSphereConnectionId")]
        public virtual VSphereConnectionData Host { get; set; }

        public long RPReservedMemoryMB { get; set; }
        public int RPReservedCpuMHZ { get; set; }

        public SubscriptionHostData()
        {
        }

        public SubscriptionHostData(ISubscriptionHostData data)
            : this()
        {
            // Fills this row from another ISubscriptionHostData through DataMapper.Map. The
            // parameterless constructor sets nothing.
            DataMapper.Map(data, this);
        }
    }
}
