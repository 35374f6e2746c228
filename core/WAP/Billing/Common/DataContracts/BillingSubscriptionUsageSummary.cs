/*
 * Per-subscription usage view combining subscription details, actual and estimated costs, account,
 * tax and fee amounts, resources and add-ons. Callers set the raw decimal amounts and then call
 * InitDerivedFields. That call computes CurrentBillAmount and fills most of the money strings,
 * which stay stale or null until it runs. TaxAmountString and similar strings are only ever
 * written by that method. Two properties compute their values on each read: the billing-period
 * string and the deleted-time string.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.ApiClient.Billing;
using Microsoft.WindowsAzurePack.Samples.DataContracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingSubscriptionUsageSummary
    {

        #region Public Properties - Subscription Information
        /// <summary>
        /// id returns SubscriptionId and UserId returns the account admin email; neither has its
        /// own storage.
        /// </summary>
        public string id
        {
            get { return SubscriptionId; }
        }

        public string UserId
        {
            get { return AccountAdminEmailId; }
        }
        public string SubscriptionId { get; set; }

        public string SubscriptionName { get; set; }

        public string PlanName { get; set; }

        public string AccountAdminEmailId { get; set; }

        public string PlanId { get; set; }
        public decimal MonthlyFee { get; set; }

        public DateTime CurrentBillingCycleStartTime { get; set; }

        public DateTime SubscriptionProvisionedDate { get; set; }

        public DateTime SubscriptionDeletedTime { get; set; }

        /// <summary>
        /// Formats with the current culture as full month name, two-digit day and four-digit year,
        /// then appends "UTC". The value is not converted to UTC here, only labelled.
        /// </summary>
        public string SubscriptionDeletedTimeString
        {
            get { return string.Format("{0} UTC", SubscriptionDeletedTime.ToString("MMMM dd, yyyy")); }
        }

        public bool IsDeleted { get; set; }
        
        public bool WasSubscriptionCreatedInThisMonth { get; set; }

        public SubscriptionState SubscriptionState { get; set; }

        /// <summary>
        /// Always false for this type.
        /// </summary>
        public bool IsUserUsage
        {
            get { return false; }
        }

        public bool IsSubscriptionValidForCurrentMonth { get; set; }

        public bool HasUsageHistory { get; set; }

        #endregion

        #region Public Properties - Actual Total Usage

        public DateTime BillingCycleStartTime { get; set; }
        public DateTime BillingCycleEndTime { get; set; }
        public decimal TotalCost { get; set; }
        public decimal UsageCost { get; set; }
        public decimal BillableCost { get; set; }

        /// <summary>
        /// This value drives CostStatusString, CurrentBillAmount and, minus the add-on fee,
        /// BillableCostString in InitDerivedFields.
        /// </summary>
        public decimal BillableCostOnUI { get; set; }

        #endregion


        #region Public Properties - Estimated Total Usage

        public decimal EstimatedUsageCost { get; set; }

        public decimal EstimatedBillableCost { get; set; }

        #endregion

        #region Public Properties - Account Information

        public decimal TotalExpenseOfUser { get; set; }
        public decimal TotalIncludedOfferCredits { get; set; }
        public decimal IncludedCostCredits { get; set; }

        public bool IsGlobalTaxSettingOn { get; set; }

        public bool IsStandardTaxRateApplicable { get; set; }

        public decimal StandardTaxRate { get; set; }

        public decimal TaxAmount { get; set; }

        public string TaxAmountString { get; set; }

        public bool IsMinimumMonthlyFeeApplicable { get; set; }

        public decimal MinimumMonthlyFee { get; set; }

        public decimal ProratedMinimumMonthlyFee { get; set; }

        public string MinimumMonthlyFeeString { get; set; }

        public string ProratedMinimumMonthlyFeeString { get; set; }

        public decimal OneTimeFee { get; set; }

        public string OneTimeFeeString { get; set; }

        public decimal ServiceCatalogAmount { get; set; }

        public string ServiceCatalogAmountString { get; set; }

        public string TotalIncludedOfferCreditsString { get; set; }

        public string TotalCostString { get; set; }

        public string BillableCostString { get; set; }

        public string FinalBillableAmountString { get; set; }

        public string EstimatedUsageCostAmountString { get; set; }

        public string CostStatusString { get; set; }

        public string CostStatusSuffixString { get; set; }

        public string MonthlyFeeString { get; set; }

        public string ISOCurrencySymbol { get; set; }

        public string CurrencySymbol { get; set; }

        #endregion

        #region Public Properties - Other info

        public string Region { get; set; }

        public int DaysRemainingInBillingCycle { get; set; }

        #endregion 

        #region Public Properties - Resource Summary

        public List<BillingResourceSummary> Resources { get; set; }

        #endregion

        #region Public Properties - Notifications
        public int ActiveNotificationsCount { get; set; }
        #endregion

        #region Public Properties - Addons
        public decimal AddOnMonthlyFee { get; set; }
        public List<BillingAddOnResourceSummary> AddOnList { get; set; }
        #endregion

        #region Public Properties - For Report
        /// <summary>
        /// Both ends use the fixed yyyy-MM-dd pattern and are joined with " - ".
        /// </summary>
        public string BillingPeriodString
        {
            get
            {
                var start = BillingCycleStartTime.ToString("yyyy-MM-dd");
                var end = BillingCycleEndTime.ToString("yyyy-MM-dd");

                return string.Format("{0} - {1}", start, end);
            }
        }
        #endregion

        public DateTime LastKnownUsageEventDate { get; set; }

        public bool IsCurrentPeriod { get; set; }

        #region Member Methods

        /// <summary>
        /// Both the cycle start and the current UTC time pass through
        /// GetDateTimeForLastDayInThisMonth before comparing. If the converted start is earlier,
        /// the result is 0. Otherwise it is the start month's day count minus today's UTC day. A
        /// 30-day month on day 12 gives 30 - 12 = 18.
        /// </summary>
        public static int GetDaysRemainingInBillingCycle(DateTime billingCycleStartTime)
        {
            var nowInBillingCycleStartTime = billingCycleStartTime.GetDateTimeForLastDayInThisMonth();

            if (nowInBillingCycleStartTime < DateTime.UtcNow.GetDateTimeForLastDayInThisMonth())
                return 0;

            return billingCycleStartTime.GetDaysInMonth() - DateTime.UtcNow.Day;
        }

        public void InitDerivedFields()
        {
            // True when the provisioned date and the cycle start give the same value under
            // GetDateTimeAtThisMonth.
            this.WasSubscriptionCreatedInThisMonth = (
                SubscriptionProvisionedDate.GetDateTimeAtThisMonth()
                == BillingCycleStartTime.GetDateTimeAtThisMonth());

            //current bill amount

            CurrentBillAmount = BillableCostOnUI - CreditBalance;

            // CurrentBillAmount was just set to BillableCostOnUI minus CreditBalance, so 120 with
            // 20 credit gives 100. It goes negative when the credit exceeds the bill.
            CurrentBillAmountString = CurrentBillAmount.GetMoneyString(CurrencySymbol, 2);

            TotalIncludedOfferCreditsString = TotalIncludedOfferCredits.GetMoneyString(CurrencySymbol, 2);
            TotalCostString = TotalCost.GetMoneyString(CurrencySymbol, 2);
            // The billable string leaves out the add-on monthly fee: 120 billable with a 15 add-on
            // shows 105.
            var moneyWithoutPlanAddOn = BillableCostOnUI - AddOnMonthlyFee;

            BillableCostString = moneyWithoutPlanAddOn.GetMoneyString(CurrencySymbol, 2);

            EstimatedUsageCostAmountString = EstimatedUsageCost.GetMoneyString(CurrencySymbol, 2);

            // The status string shows the full BillableCostOnUI, add-ons included, and is paired
            // with a fixed suffix.
            CostStatusString = BillableCostOnUI.GetMoneyString(CurrencySymbol, 2);
            CostStatusSuffixString = " current bill amount";

            // These fields are formatted to two places from their current values, so the amounts
            // must be assigned before InitDerivedFields runs.
            MonthlyFeeString = MonthlyFee.GetMoneyString(CurrencySymbol, 2);
            OneTimeFeeString = OneTimeFee.GetMoneyString(CurrencySymbol, 2);
            ServiceCatalogAmountString = ServiceCatalogAmount.GetMoneyString(CurrencySymbol, 2);
            TaxAmountString = TaxAmount.GetMoneyString(CurrencySymbol, 2);
            MinimumMonthlyFeeString = MinimumMonthlyFee.GetMoneyString(CurrencySymbol, 2);
            ProratedMinimumMonthlyFeeString = ProratedMinimumMonthlyFee.GetMoneyString(CurrencySymbol, 2);
        }


        #endregion

        /// <summary>
        /// Read by InitDerivedFields. The next two properties are overwritten each time that method
        /// runs.
        /// </summary>
        public decimal CreditBalance { get; set; }

        public decimal CurrentBillAmount { get; set; }

        public string CurrentBillAmountString { get; set; }
    }
}
