namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Kind of promotion, split into one-time and monthly forms, flat or percentage, and per
    /// subscription.
    /// </summary>
    public enum PromotionTypeEnum
    {
        None,
        RecurringMonthly=10,
        OneTime = 20,
        RecurringMonthlyPercentage=30,
        OneTimePercentage   = 40,
        RecurringMonthlyForSubscription=50,
        OneTimeSubscription=60,
        NewUserCredit = 100,        // used when a new azure pack subscription is created, and the user gets credits
        ReferralNewUserCredit = 200 // used when a new azure pack subascription is created due to the referral code, and the user gets extra credits
    }
}
