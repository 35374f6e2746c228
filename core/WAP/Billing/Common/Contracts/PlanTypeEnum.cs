namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Billing model of a plan; None is the default zero value.
    /// </summary>
    public enum PlanTypeEnum
    {
        None,
        PayAsYouGo=10,
        FixedPayment=20,

        // Names the billing persistence and jobs use.
        Subscription = 30,
        MinimumMonthlyFee = 40,
        // The CSP Azure rate-card profile the general tasks job creates.
        CSPUsage = 50
    }
}
