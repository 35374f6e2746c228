/*
 * Display labels for the two plan types: pay-as-you-go and fixed payment.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class PlanTypeDisplayConstants
    {
        public const string PayAsYouGo = "Pay-As-You-Go Plan";
        public const string FixedPayment = "Fixed Payment Plan";
    }
}
