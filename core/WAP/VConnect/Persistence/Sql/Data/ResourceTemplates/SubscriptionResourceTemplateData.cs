/*
 * Join row linking a subscription to a resource template. The key is the pair SubscriptionId and
 * then ResourceTemplateId, so a given template can be tied to a given subscription only once.
 */
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceTemplates
{
    [Table("SubscriptionResourceTemplates")]
    public class SubscriptionResourceTemplateData
    {
        // Foreign key
        [Key]
        [Column(Order = 0)]
        public string SubscriptionId { get; set; }
        // Navigation property
        [ForeignKey("SubscriptionId")]
        public virtual SubscriptionData Subscription { get; set; }

        // Primary key
        [Key]
        [Column(Order = 1)]
        public long ResourceTemplateId { get; set; }
        // Navigation property
        [ForeignKey("ResourceTemplateId")]
        public virtual ResourceTemplateData ResourceTemplate { get; set; }

        /// <summary>
        /// Concurrency token that the database changes on each update of the row.
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }
    }
}
