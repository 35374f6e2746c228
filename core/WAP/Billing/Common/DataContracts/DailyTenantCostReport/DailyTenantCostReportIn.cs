/*
 * Input record for one daily cost report row: a time window, the scope it covers (its kind set by
 * ScopeTypeEnum and its identity by ScopeId), the currency, and cost parts running from actual
 * cost through credits and tax to billable cost.
 */
using System;
using System.Net.Http;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts.DailyTenantCostReport
{
    public class DailyTenantCostReportIn
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public ScopeTypeEnum ScopeTypeEnum { get; set; }
        public string ScopeId { get; set; } //this can be Tenant Id(AdminId) or Subscription Id, or custom tag, or Region names

        public string ISOCurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }

        public decimal ActualTotalCost { get; set; }
        public decimal TotalCredits { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal UserCredits { get; set; }
        public decimal BillableCost { get; set; }

    }
}
