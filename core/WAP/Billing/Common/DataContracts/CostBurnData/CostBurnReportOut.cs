/*
 * Carries one subscription's cost burn for a month: day-by-day amounts, each flagged as actual or
 * projected, plus current and forecasted totals. The day count and the two cost strings are worked
 * out on each read from the stored fields, not kept separately.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.Common.DataContracts.CostBurnData
{
    public class CostBurnReportOut
    {
        public string AdminId { get; set; }
        public string SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }

        public int TotalDaysInMonth { get; set; }
        public int RemainingDaysInMonth { get; set; }

        /// <summary>
        /// Derived on each read, e.g. 30 total days with 12 remaining gives 18 days passed.
        /// </summary>
        public int DaysPassedInMonth { get { return TotalDaysInMonth - RemainingDaysInMonth; } }
        public List<DailyCostBurnout> DailyCostBurnoutList { get; set; }

        public string ISOCurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }

        public decimal CurrentCost { get; set; }
        public decimal ForecastedCost { get; set; }

        /// <summary>
        /// Formats with two decimals and the ISO code, e.g. 12.5 with EUR gives 12.50 EUR. The
        /// decimal separator follows the current culture.
        /// </summary>
        public string CurrentCostString { get { return string.Format("{0:0.00} {1}", CurrentCost, ISOCurrencyCode); } }
        public string ForecastedCostString { get { return string.Format("{0:0.00} {1}", ForecastedCost, ISOCurrencyCode); } }

        public CostBurnReportOut()
        {
            DailyCostBurnoutList = new List<DailyCostBurnout>();
        }
    }

    // Current month means from day 1 to the current day of the month: MTD refers to Month-to-Date
    public class DailyCostBurnout
    {
        public int Day { get; set; }
        public decimal Amount { get; set; }
        public bool IsProjected { get; set; }

        public DailyCostBurnout(int day, decimal amount, bool isProjected)
        {
            Day = day;
            Amount = amount;
            IsProjected = isProjected;
        }
    }
}
