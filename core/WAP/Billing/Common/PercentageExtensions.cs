namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// Percentages as the billing code uses them (tier discounts, late fees, budgets, usage shares).
    /// </summary>
    public static class PercentageExtensions
    {
        /// <summary>
        /// percent per cent of value: 1000m.GetPercentage(20) is 200, and -30 gives -300.
        /// </summary>
        public static decimal GetPercentage(this decimal value, decimal percent)
        {
            return value * percent / 100;
        }

        /// <summary>
        /// The share of part in total, in per cent: 3.GetPercentage(12) is 25; 0 when total is 0.
        /// </summary>
        public static decimal GetPercentage(this int part, int total)
        {
            return total == 0 ? 0 : (decimal)part * 100 / total;
        }
    
        /// <summary>
        /// How much of a quota is consumed, in per cent: 45m.GetQuotaConsumptionPercentage(60) is 75;
        /// 0 when the quota is 0.
        /// </summary>
        public static decimal GetQuotaConsumptionPercentage(this decimal consumed, decimal quota)
        {
            return quota == 0 ? 0 : consumed * 100 / quota;
        }
    }
}
