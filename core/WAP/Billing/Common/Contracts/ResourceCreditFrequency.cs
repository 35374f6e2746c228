namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// How often a resource credit applies.
    /// </summary>
    public enum ResourceCreditFrequency
    {
        None,
        OneTime = 100,
        RecurringMonthly = 200,

        // Names the billing persistence and jobs use.
        BySubscription = 300,
        ByMonth = 400
    }
}
