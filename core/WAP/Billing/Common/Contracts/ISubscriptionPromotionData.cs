/*
 * Records a promotion applied to one subscription: its type, amount, period, and optional start
 * and end times.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface ISubscriptionPromotionData
    {
        Int32 Id { get; set; }

        System.String SubscriptionId { get; set; }

        PromotionTypeEnum PromotionType { get; set; }

        System.String PromotionTypeString { get; set; }

        Decimal PromotionAmount { get; set; }

        /// <summary>
        /// This period is Int32, while IPricingProfileData.PromoPeriod is Double. Copying across
        /// needs an explicit cast, which truncates, so 2.5 becomes 2.
        /// </summary>
        Int32 PromotionPeriod { get; set; }

        DateTime? StartTime { get; set; }

        DateTime? EndTime { get; set; }

        DateTime CreatedTime { get; set; }

        DateTime UpdatedTime { get; set; }
    }
}
