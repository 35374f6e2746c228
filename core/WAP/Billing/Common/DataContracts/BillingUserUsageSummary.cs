using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// One tenant user's usage and cost for a billing period, over all the user's subscriptions
    /// in one currency (the user-level counterpart of BillingSubscriptionUsageSummary).
    /// </summary>
    public class BillingUserUsageSummary
    {
        public string UserId { get; set; }
        public bool IsOwner { get; set; }
        public string SubId { get; set; }
        public string CurrencySymbol { get; set; }
        public string ISOCurrencySymbol { get; set; }
        public string Region { get; set; }
        public DateTime BillingCycleStartTime { get; set; }
        public DateTime BillingCycleEndTime { get; set; }
        public bool IsCurrentPeriod { get; set; }
        public bool HasUsageHistory { get; set; }
        public int SubscriptionsCount { get; set; }
        public int ActiveNotificationsCount { get; set; }

        public decimal MonthlyFee { get; set; }
        public decimal AddOnMonthlyFee { get; set; }
        public decimal TaxAmount { get; set; }
        public bool IsGlobalTaxSettingOn { get; set; }
        public bool IsStandardTaxRateApplicable { get; set; }
        public bool IsMinimumMonthlyFeeApplicable { get; set; }
        public decimal MinimumMonthlyFee { get; set; }
        public decimal OneTimeFee { get; set; }
        public decimal ServiceCatalogFee { get; set; }

        public decimal TotalCost { get; set; }
        public decimal TotalBillableCost { get; set; }
        public decimal TotalUsageCost { get; set; }
        public decimal BillableCostOnUI { get; set; }

        public decimal AvailableMonthlyPlanCredits { get; set; }
        public decimal ConsumedMonthlyPlanCredits { get; set; }
        public decimal CreditBalance { get; set; }

        public decimal CurrentBillAmount { get; set; }
        public string CurrentBillAmountString { get; set; }

        /// <summary>
        /// Run after the amounts and CurrencySymbol are set: the bill amount is the billable cost
        /// shown less the credit balance at that time.
        /// </summary>
        public void InitDerivedFields()
        {
            CurrentBillAmount = BillableCostOnUI - CreditBalance;
            CurrentBillAmountString = CurrentBillAmount.GetMoneyString(CurrencySymbol, 2);
        }
    }
}
