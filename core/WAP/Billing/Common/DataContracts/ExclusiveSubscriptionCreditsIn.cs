/*
 * Credits request for a single subscription and promotion type.
 */
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ExclusiveSubscriptionCreditsIn
    {
        /// <summary>
        /// Nullable, so a new record can be sent without an ID. The three-argument constructor
        /// leaves it null.
        /// </summary>
        public int? Id { get; set; }

        public string SubscriptionId { get; set; }

        public PromotionTypeEnum PromotionType { get; set; }

        public decimal Credits { get; set; }

        /// <summary>
        /// Leaves every property at its default value.
        /// </summary>
        public ExclusiveSubscriptionCreditsIn()
        {
        }

        public ExclusiveSubscriptionCreditsIn(string subscriptionId, PromotionTypeEnum promoType, decimal credit)
        {
            this.SubscriptionId = subscriptionId;
            this.PromotionType = promoType;
            this.Credits = credit;
        }
    }
}
