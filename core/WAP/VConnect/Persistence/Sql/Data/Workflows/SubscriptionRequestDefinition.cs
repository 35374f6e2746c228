/*
 * Row that assigns a request definition id for each subscription and request type. The key is
 * SubscriptionId and then RequestType, so a subscription has at most one definition per type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.VConnect.Api.Data;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.Workflows
{
    [Table("SubscriptionRequestDefinitions")]
    public class SubscriptionRequestDefinition
    {
        /// <summary>
        /// Foreign key
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Navigation property
        /// </summary>
        [ForeignKey("SubscriptionId")]
        public virtual SubscriptionData Subscription
        {
            get;
            set;
        }


        [Key]
        [Column(Order = 1)]
        [MaxLength(256)]
        public string RequestType { get; set; }

        /// <summary>
        /// Plain number; this class declares no foreign key for it.
        /// </summary>
        public long RequestDefinitionId { get; set; }


        [Timestamp]
        public byte[] RowVersion { get; set; }
    }
}
