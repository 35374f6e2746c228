using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    #region Enums

    public enum PromotionTypeEnum
    {
        None = 0,
        NewUserCredit = 100,        // used when a new azure pack subscription is created, and the user gets credits
        ReferralNewUserCredit = 200 // used when a new azure pack subascription is created due to the referral code, and the user gets extra credits
    }
    #endregion

    #region Interface
    /// <summary>
    /// Credits granted to one subscription. ExpiryDate null means no expiry; IsDeleted hides the
    /// row without removing it.
    /// </summary>
    public interface IExclusiveSubscriptionCreditsData
    {
        Int32 Id { get; set; }
        String SubscriptionId { get; set; }
        decimal Credits { get; set; }
        bool IsDeleted { get; set; }
        bool HasPlanLevelCredits { get; set; }
        /// <summary>
        /// PlanCreditsAmount applies only when HasPlanLevelCredits is set.
        /// </summary>
        decimal PlanCreditsAmount { get; set; }
        DateTime? ExpiryDate { get; set; }
        PromotionTypeEnum PromotionType { get; set; }
        string PromotionTypeString { get; set; }
        DateTime CreatedTime { get; set; }
        DateTime UpdatedTime { get; set; }

    }
    #endregion
}
