/*
 * Holds one month's cost totals as decimals: overall, billable and usage cost, plan credit sums,
 * tax, add-ons, minimum monthly fee, one-time fee and service catalog fee. Nothing here derives
 * one total from the others.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class UserCostSummary
    {
        public DateTime Month { get; set; }
        public decimal TotalCost { get; set; }
        public decimal TotalBillableCost { get; set; }
        public decimal TotalUsageCost { get; set; }
        public decimal MonthlyPlanCreditsSum { get; set; }
        public decimal EffectiveMonthlyPlanCreditsSum { get; set; }
        public decimal TotalTaxAmount { get; set; }
        public decimal TotalAddOnAmount { get; set; }
        public decimal TotalMinimumMonthlyFee { get; set; }
        public decimal TotalOneTimeFee { get; set; }
        public decimal TotalServiceCatalogFee { get; set; }
    }
}
