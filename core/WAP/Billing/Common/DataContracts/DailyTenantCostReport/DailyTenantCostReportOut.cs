/*
 * Output form of a daily cost report row that implements IDailyTenantCostReport. It repeats the
 * input's fields and adds ScopeTypeString, which is stored separately and not derived from
 * ScopeTypeEnum here, so both must be set together.
 */
using System;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts.DailyTenantCostReport
{
    public  class DailyTenantCostReportOut:IDailyTenantCostReport
    {
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }

        public ScopeTypeEnum ScopeTypeEnum { get; set; }
        public string ScopeTypeString { get; set; }
        public string ScopeId { get; set; }  //this can be Tenant Id(AdminId) or Subscription Id, or custom tag, or Region names

        public string ISOCurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }

        public decimal ActualTotalCost { get; set; }
        public decimal TotalCredits { get; set; }
        public decimal TaxAmount { get; set; }
        public decimal UserCredits { get; set; }
        public decimal BillableCost { get; set; }
    }
}
