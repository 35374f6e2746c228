/*
 * Maps a promotion attached to a subscription: amount, period, optional start and end, and created
 * and updated times. Only the string form of the promotion type is stored; the enum property is
 * not mapped.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using Common.Contracts;
    using Newtonsoft.Json;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("SubscriptionPromotions")]
    public class SubscriptionPromotionData : ISubscriptionPromotionData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string SubscriptionId { get; set; }
        
        [NotMapped]
        public PromotionTypeEnum PromotionType { get; set; }

        [MaxLength(128)]
        public string PromotionTypeString
        {
            get { return this.PromotionType.ToString(); }
            // Null text is ignored, and text that Enum.TryParse rejects, such as a name that is
            // not a member, leaves PromotionType unchanged. TryParse here is case-sensitive and
            // also accepts numeric text.
            set { if (value == null) { return; } PromotionTypeEnum enam; if (Enum.TryParse<PromotionTypeEnum>(value, out enam)) { this.PromotionType = enam; } }
        }
        
        public decimal PromotionAmount { get; set; }
        public int PromotionPeriod { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime UpdatedTime { get; set; }

        /// <summary>
        /// Kept out of JSON output so serialising a promotion does not include its subscription.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("SubscriptionId")]
        public virtual SubscriptionData Subscription { get; set; }

        public SubscriptionPromotionData()
        {
            // Both times start at the earliest SQL Server datetime value.
            this.CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;

        }
    }
}
