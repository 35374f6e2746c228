/*
 * Daily costs for one month, with one list of daily values for each currency. The currency's
 * symbol and ISO code are stored next to that currency's list.
 */
using System;
using System.Collections.Generic;
using SelbeLix.Billing.DataContracts.Report;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class DailyCostSummaryOut
    {
        public DateTime MonthStartTime { get; set; }

        public DateTime MonthEndTime { get; set; }

        public List<DailyCostSummaryDetails> DailyCostSummaryDetails { get; set; }
    }

    /// <summary>
    /// One currency's daily cost values. CostPerDay holds one decimal per entry.
    /// </summary>
    public class DailyCostSummaryDetails
    {
        public string CurrencySymbol { get; set; }

        public string ISOCurrencySymbol { get; set; }

        public List<decimal> CostPerDay { get; set; }
    }
}
