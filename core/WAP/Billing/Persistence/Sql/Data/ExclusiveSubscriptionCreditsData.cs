/*
 * Maps the ExclusiveSubscriptionCredits table: a credit amount and promotion type attached to a
 * subscription, with optional plan-level credits, an optional expiry date and a soft-delete flag.
 * PromotionTypeString stores the enum as text of at most 128 characters and ignores null or
 * unparseable input. Navigations lead to the owning subscription through SubscriptionId and to a
 * SubscriptionPromotionData row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("ExclusiveSubscriptionCredits")]
    public class ExclusiveSubscriptionCreditsData : IExclusiveSubscriptionCreditsData
    {
        #region Constructors

        public ExclusiveSubscriptionCreditsData()
            : base()
        {
            // SQL minimum placeholders keep both timestamps within SQL datetime range until real
            // times are set. The copy constructor below does not apply them.
            this.CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        public ExclusiveSubscriptionCreditsData(IExclusiveSubscriptionCreditsData subscriptionCreditsData)
        {
            DataMapper.Map<IExclusiveSubscriptionCreditsData, ExclusiveSubscriptionCreditsData>(subscriptionCreditsData, this);
        }
        #endregion

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        public string SubscriptionId { get; set; }

        public PromotionTypeEnum PromotionType { get; set; }

        [MaxLength(128)]
        public string PromotionTypeString
        {
            get
            {
                return this.PromotionType.ToString();
            }
            set
            {
                // Null, or text that names no member, leaves PromotionType as it was. Numeric text
                // is accepted by Enum.TryParse even without a matching member.
                if (null == value)
                {
                    return;
                }

                PromotionTypeEnum promotionTypeEnumValue;
                if(Enum.TryParse(value,out promotionTypeEnumValue))
                {
                    this.PromotionType = promotionTypeEnumValue;
                }
            }
        }

        public decimal Credits { get; set; }

        public bool IsDeleted { get; set; }

        public bool HasPlanLevelCredits { get; set; }

        public decimal PlanCreditsAmount { get; set; }

        /// <summary>
        /// Nullable, so a credit can exist without an expiry date.
        /// </summary>
        public DateTime? ExpiryDate { get; set; }
        
        public System.DateTime CreatedTime
        {
            get;
            set;
        }

        public System.DateTime UpdatedTime
        {
            get;
            set;
        }

        [JsonIgnore]
        [ForeignKey("SubscriptionId")]
        public virtual SubscriptionData Subscription
        {
            get;
            set;
        }

        public virtual SubscriptionPromotionData SubscriptionPromotion
        {
            get;
            set;
        }
    }
}
