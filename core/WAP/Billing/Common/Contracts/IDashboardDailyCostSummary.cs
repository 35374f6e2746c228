/*
 * Holds one cost-per-day figure for a StartTime to EndTime window, with its currency code and
 * symbol.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IDashboardDailyCostSummary
    {
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }

        string ISOCurrencySymbol { get; set; }

        string CurrencySymbol { get; set; }

        decimal CostPerDay { get; set; }
    }
}
