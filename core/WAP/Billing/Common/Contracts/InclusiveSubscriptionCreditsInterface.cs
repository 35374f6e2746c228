/*
 * Declares a credits record for one subscription: an amount, optional plan-level credits, a
 * nullable expiry date, a promotion type as an enum and a string, a deletion flag, and created and
 * updated times.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    #region Interface
    public interface IExclusiveSubscriptionCreditsData
    {
        Int32 Id { get; set; }
        String SubscriptionId { get; set; }
        decimal Credits { get; set; }
        bool IsDeleted { get; set; }
        bool HasPlanLevelCredits { get; set; }
        decimal PlanCreditsAmount { get; set; }
        DateTime? ExpiryDate { get; set; }
        PromotionTypeEnum PromotionType { get; set; }
        string PromotionTypeString { get; set; }
        DateTime CreatedTime { get; set; }
        DateTime UpdatedTime { get; set; }

    }
    #endregion
}
