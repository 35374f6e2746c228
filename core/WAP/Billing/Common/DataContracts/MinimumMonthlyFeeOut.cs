/*
 * Whether a minimum monthly fee applies, and its amount.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class MinimumMonthlyFeeOut
    {
        public bool IsMinimumMonthlyFeeApplicable { get; set; }

        public decimal MinimumMonthlyFee { get; set; }
    }
}
