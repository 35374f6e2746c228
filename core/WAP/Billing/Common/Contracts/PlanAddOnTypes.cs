/*
 * Tells a plan from an add-on; Plan is 0, so an unset value reads as Plan.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public enum PlanAddOnTypes
    {
        Plan,
        AddOn
    }
}
