/*
 * Summarizes one metered resource's usage and cost; InitComputedFields must run after the raw
 * values are set to fill the two display strings.
 */
using System;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingResourceSummary
    {
        public readonly static string MoneyUIDisplayFormat = "{0} {1:0.00}";

        public string MeteredResourceName { get; set; }
        public long MeteredResourcePricingDataId { get; set; }
        public string MeteredResourceDisplayName { get; set; }
        public double Units { get; set; }
        public decimal Cost { get; set; }
        public string CurrencySymbol { get; set; }
        public string UnitDisplayName { get; set; }
        
        public string CostString { get; set; }
        public string UnitsString { get; set; }

        /// <summary>
        /// Uses the current culture. Example: "$", Cost 12.5, Units 3.456, unit "GB" and 10 credits
        /// give "$ 12.50" and "3.46 GB (Included: 10)"; credits of zero or less add no suffix.
        /// </summary>
        public void InitComputedFields(double unitCreditsForMonth)
        {
            CostString = string.Format(MoneyUIDisplayFormat, CurrencySymbol, Cost);
            UnitsString = String.Format("{0:0.00} {1}", Units, UnitDisplayName);

            if (unitCreditsForMonth > 0)
            {
                UnitsString += string.Format(" (Included: {0})", unitCreditsForMonth);
            }
        }
    }
}
