/*
 * Tier discount settings: whether tiers are based on units, a baseline, and a list of tier rates.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class TierDiscount
    {
        public bool IsTierBasedOnUnits { get; set; }
        public decimal BaseLine { get; set; }
        public List<TierDiscountRate> TierDiscountRate { get; set; }

        /// <summary>
        /// Starts with an empty rate list so that rates can be added straight away.
        /// </summary>
        public TierDiscount()
        {
            this.TierDiscountRate = new List<TierDiscountRate>();
        }
    }
    /// <summary>
    /// A tier's start value and its discount percent.
    /// </summary>
    public class TierDiscountRate
    {
        public decimal Start { get; set; }
        public decimal DiscountPercent { get; set; }
    }
}
