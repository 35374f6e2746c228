/*
 * Describes a cost report from StartTime to EndTime for a scope, given as a ScopeTypeEnum, its
 * string form and a scope id. It holds actual cost, total credits, tax, user credits and billable
 * cost in one currency.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IDailyTenantCostReport
    {
        DateTime StartTime { get; set; }

        DateTime EndTime { get; set; }

        ScopeTypeEnum ScopeTypeEnum { get; set; }

        string ScopeTypeString { get; set; }

        string ScopeId { get; set; }

        string ISOCurrencyCode { get; set; }

        string CurrencySymbol { get; set; }

        decimal ActualTotalCost { get; set; }

        decimal TotalCredits { get; set; }

        decimal TaxAmount { get; set; }

        decimal UserCredits { get; set; }

        decimal BillableCost { get; set; }

    }
}
