namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Whether a resource credit counts units or cost.
    /// </summary>
    public enum ResourceCreditType
    {
        None,
        UnitCredit=10,
        CostCredit=20,

        // Names the billing persistence and jobs use.
        ResourceUnit = UnitCredit,
        ResourceCost = CostCredit,
        // Names the usage aggregators use: monthly unit credits and fixed-cost credits, and
        // credits that are not for usage.
        Monthly = UnitCredit,
        ContributeUsageCredit = UnitCredit,
        FixedCost = CostCredit,
        NonUsageCredit = 30
    }
}
