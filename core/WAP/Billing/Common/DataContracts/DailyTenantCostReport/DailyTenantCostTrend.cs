/*
 * Groups per-day billable costs under one scope and its display name. Each day entry carries its
 * own currency code and symbol, so one list can hold entries in different currencies.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts.DailyTenantCostReport
{
    // it can be a tenant name or a subscription name
    public class DailyTenantCostTrend
    {
        public string ScopeId { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Not initialised here, so it stays null until assigned.
        /// </summary>
        public List<DailyTenantCostModel> DailyTenantCostList { get; set; }
    }
    public class DailyTenantCostModel
    {
        public int Day { get; set; }
        public string ISOCurrencyCode { get; set; }
        public string CurrencySymbol { get; set; }
        public decimal BillableCost { get; set; }

        public DailyTenantCostModel(int day, string isoCurrencyCode, string currencySymbol, decimal billableCost)
        {
            Day = day;
            ISOCurrencyCode = isoCurrencyCode;
            CurrencySymbol = currencySymbol;
            BillableCost = billableCost;
        }
    }
}
