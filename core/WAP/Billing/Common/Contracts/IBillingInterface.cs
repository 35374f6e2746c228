namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Cycle lengths, spaced by 100.
    /// </summary>
    public enum BillingCycleEnum
    {
        Month = 100, // Calendar Month
        BiMonth = 200,
        Quarter = 300,
        Year = 400,

        // Names the billing persistence and jobs use.
        Monthly = Month,
        Quarterly = Quarter,
        Yearly = Year
    }

    /// <summary>
    /// Each month is its quarter's starting month plus an offset, so the values run 1 to 12. For
    /// example, May is Q2 + 1 = 5.
    /// </summary>
    public enum BillingCycleMonthEnum
    {
        January = BillingCycleQuarterEnum.Q1 + 0,
        February = BillingCycleQuarterEnum.Q1 + 1,
        March = BillingCycleQuarterEnum.Q1 + 2,
        April = BillingCycleQuarterEnum.Q2 + 0,
        May = BillingCycleQuarterEnum.Q2 + 1,
        June = BillingCycleQuarterEnum.Q2 + 2,
        July = BillingCycleQuarterEnum.Q3 + 0,
        August = BillingCycleQuarterEnum.Q3 + 1,
        September = BillingCycleQuarterEnum.Q3 + 2,
        October = BillingCycleQuarterEnum.Q4 + 0,
        November = BillingCycleQuarterEnum.Q4 + 1,
        December = BillingCycleQuarterEnum.Q4 + 2,
    }

    /// <summary>
    /// Each quarter's value is the number of its first month, so a month's quarter is the greatest
    /// value not above it.
    /// </summary>
    public enum BillingCycleQuarterEnum
    {
        Q1 = 1, // January, February, March
        Q2 = 4, // April, May, June
        Q3 = 7, // July, August, September
        Q4 = 10 // October, November, December
    }

    /// <summary>
    /// Handling state of a billing event. Skipped and Processed are both final.
    /// </summary>
    public enum BillingEventStatus
    {
        None = 0,
        New = 10,
        Skipped = 20,
        Processed = 50,

        // Names the billing persistence and jobs use.
        Created = New,
        Received = 30,
        // The name the billing events processor uses.
        Skip = Skipped
    }

    public enum BillingEventType
    {
        None = 0,
        Create = 100,
        Update = 200,
        Suspend = 300,
        Delete = 500,
        ResourceLowCredit = 700,
        Custom = 900,
        // A resource decommissioned for low credit (the billing events job).
        ResourceLowCreditDecommission = 800
    }
}
