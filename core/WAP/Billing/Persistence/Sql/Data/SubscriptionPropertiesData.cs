/*
 * Maps one key and value pair attached to a subscription, with its last update time.
 * SubscriptionId is the foreign key to SubscriptionData, and that navigation is left out of JSON
 * output, so serialising a property does not include the subscription.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using Common.Contracts;
    using Newtonsoft.Json;
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ComponentModel.DataAnnotations;

    [Table("SubscriptionProperties")]
    public class SubscriptionPropertiesData: ISubscriptionPropertiesData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        public string SubscriptionId { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public DateTime LastUpdatedTime { get; set; } 

        [JsonIgnore]
        [ForeignKey("SubscriptionId")]
        public virtual SubscriptionData Subscriptions { get; set; }

        public SubscriptionPropertiesData()
        {
        }
    }
}
