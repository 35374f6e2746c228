/*
 * Holds promotion-eligible units, total units and a flag saying whether a promotion applies.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class MeteredPricingPromo
    {
        public double EligiblePromoUnits { get; set; }
        public double TotalUnits { get; set; }
        public bool IsPromotionApplicable { get; set; }
    }
}
