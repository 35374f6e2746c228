/*
 * Maps a row of API.AzurePackSubscriptionsInfo that links a subscription id to an email address, a
 * provider name and free-form JSON, with created, updated and deleted times. The updated and
 * deleted times are nullable and stay null until set.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using Common;
    using Common.Contracts;
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("AzurePackSubscriptionsInfo", Schema = "API")]
    public class AzurePackSubscriptionData : IAzurePackSubscriptionData, IAzurePackSubscriptionInfo
    {
        [Key()]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// The index is not unique, so several rows may carry the same SubscriptionId.
        /// </summary>
        [MaxLength(128)]
        [Index("IX_SubscriptionId", IsUnique = false)]
        public string SubscriptionId { get; set; }

        [MaxLength(254)]
        public string EmailId { get; set; }

        [MaxLength(128)]
        public string ProviderName { get; set; }

        public string AdditionalInfoJson { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime? UpdatedTime { get; set; }

        public DateTime? DeletedTime { get; set; }

        public AzurePackSubscriptionData()
        {
        }

        public AzurePackSubscriptionData(IAzurePackSubscriptionInfo data)
            : this()
        {
            // Runs the empty constructor first, then hands data and this instance to DataMapper.
            DataMapper.Map<IAzurePackSubscriptionInfo, AzurePackSubscriptionData>(data, this);
        }
    }
}
