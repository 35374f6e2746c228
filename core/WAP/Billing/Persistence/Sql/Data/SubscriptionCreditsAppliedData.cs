/*
 * Maps a credit amount applied to a subscription over a start-to-end period, with its source kept
 * as a string. SubscriptionId links to SubscriptionData, and that link is left out of JSON output
 * so serialising a credit row does not pull in the subscription.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using Newtonsoft.Json;

    [Table("SubscriptionCreditsApplied")]
    public class SubscriptionCreditsAppliedData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string SubscriptionId { get; set; }
        public decimal CreditAmount { get; set; }
        public string CreditSourceString { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        [JsonIgnore]
        [ForeignKey("SubscriptionId")]
        public virtual SubscriptionData Subscriptions { get; set; }

        public SubscriptionCreditsAppliedData()
        {

        }
    }
}
