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
        ReferralNewUserCredit = 200, // used when a new azure pack subascription is created due to the referral code, and the user gets extra credits

        // Names the billing persistence and jobs use.
        Undefined = None,
        Custom = 300,
        Usage = 310,
        Days = 320,
        Monthly = 330,
        MonthlyFixedFee = 340,
        Periodic = 350,
        Unlimited = 360,
        FixedInDollars = 370,
        FixedInPercentage = 380,
        AbsoluteOnPlan = 390,
        PercentageOnPlan = 400,
        AbsoluteExclusiveHours = 410,
        PercentageExclusiveHours = 420,
        TotalSpendMultiplier = 430,
        TotalDiscountedCostMultiplier = 440
    }
}
