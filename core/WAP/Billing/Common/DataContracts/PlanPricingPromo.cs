/*
 * Holds eligible promo credits and percent, total credits and a flag for whether a promotion
 * applies.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class PlanPricingPromo
    {
        public decimal EligiblePromoCredits { get; set; }
        public double EligiblePromoPercent { get; set; }
        public decimal TotalCredits { get; set; }
        public bool IsPromotionApplicable { get; set; }
    }
}
