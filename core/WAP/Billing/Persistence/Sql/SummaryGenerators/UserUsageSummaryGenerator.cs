/*
 * Builds one user's usage summary for a month. It copies the header fields from a subscription
 * summary and adds cost totals across the user's subscriptions. GetUserSubscriptions picks the
 * tenant's subscriptions created before the end of the month, optionally only those in one
 * currency. Generate adds any co-admin subscription ids, counts open notifications and picks one
 * of three cost paths. It then works out the billable cost shown on the UI. GetUserCostSummary
 * merges in the explicit subscriptions, hands them to PaugUserCostSummaryGenerator and folds
 * add-on, minimum and one-time fees into the totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators
{
    class UserUsageSummaryGenerator
    {
        public BillingUserUsageSummary Generate(BillingSubscriptionUsageSummary bss, DateTime month, BillingDbContext db, List<string> subscriptionIds, string tenantUserId, bool isCoAdminSubsSummaryForUser)
        {
            string usersCurrencyCode = bss.ISOCurrencySymbol;

            // The user's subscriptions are filtered to the currency of the subscription summary
            // passed in.
            List<string> usersSubscriptionIds = this.GetUserSubscriptions(tenantUserId, usersCurrencyCode, month, db).Select(s => s.SubscriptionId).ToList();
            // Include Coadmin sub summary
            if (subscriptionIds != null)
            {
                usersSubscriptionIds.AddRange(subscriptionIds);
            }

            // Returns null when the user has neither owned nor co-admin subscriptions in this
            // currency, so callers must handle null.
            if (usersSubscriptionIds.Count() == 0) { return null; }

            // Counts the notifications on any of these subscriptions that have not been dismissed.
            int notificationsCount = db.Notifications.Count(s => usersSubscriptionIds.Contains(s.SubscriptionID) && !s.IsDismissed);

            #region UserCost
            UserCostSummary costSummary = new UserCostSummary();
            decimal billableCostOnUi;

            // There are three cost paths. In the co-admin-only view, only the given subscriptions
            // are summed by the co-admin generator. If co-admin ids are given outside that view,
            // the user's own cost includes them. Otherwise only the user's own subscriptions
            // count.
            if (isCoAdminSubsSummaryForUser)
            {
                costSummary = CoAdminsUserUsageSummaryGenerator.GetCoAdminSubscriptionsSummaryForUser(subscriptionIds, db, month);
            }
            else if (subscriptionIds != null)
            {
                costSummary = GetUserCostSummary(tenantUserId, month, db, subscriptionIds, usersCurrencyCode);
                var coAdminSubSummary = CoAdminsUserUsageSummaryGenerator.GetCoAdminSubscriptionsSummaryForUser(subscriptionIds, db, month);
            }
            else
            {
                costSummary = GetUserCostSummary(tenantUserId, month, db, subscriptionIds, usersCurrencyCode);
            }

            // The UI cost is billable cost minus the plan credits used, plus tax, and is never
            // below zero. For example, 100 billable, 30 credits and 10 tax give 80. With 150
            // credits the result would be -40, which is clamped to 0.
            billableCostOnUi = Math.Max(costSummary.TotalBillableCost - costSummary.EffectiveMonthlyPlanCreditsSum + costSummary.TotalTaxAmount, decimal.Zero);
            #endregion

            BillingUserUsageSummary userUsageSummary = new BillingUserUsageSummary()
            {
                UserId = tenantUserId,
                CurrencySymbol = bss.CurrencySymbol,
                ISOCurrencySymbol = bss.ISOCurrencySymbol,
                Region = bss.Region,
                BillingCycleStartTime = bss.BillingCycleStartTime,
                BillingCycleEndTime = bss.BillingCycleEndTime,
                IsCurrentPeriod = bss.IsCurrentPeriod,
                MonthlyFee = bss.MonthlyFee,
                SubscriptionsCount = usersSubscriptionIds.Count,
                HasUsageHistory = bss.HasUsageHistory,

                TaxAmount = costSummary.TotalTaxAmount,
                AddOnMonthlyFee = costSummary.TotalAddOnAmount,
                IsGlobalTaxSettingOn = bss.IsGlobalTaxSettingOn,
                IsStandardTaxRateApplicable = bss.IsStandardTaxRateApplicable,
                IsMinimumMonthlyFeeApplicable = bss.IsMinimumMonthlyFeeApplicable,
                MinimumMonthlyFee = costSummary.TotalMinimumMonthlyFee,
                OneTimeFee = costSummary.TotalOneTimeFee,
                ServiceCatalogFee = costSummary.TotalServiceCatalogFee,

                TotalCost = costSummary.TotalCost,
                TotalBillableCost = costSummary.TotalBillableCost,
                TotalUsageCost = costSummary.TotalUsageCost,
                BillableCostOnUI = billableCostOnUi,

                AvailableMonthlyPlanCredits = costSummary.MonthlyPlanCreditsSum,
                ConsumedMonthlyPlanCredits = costSummary.EffectiveMonthlyPlanCreditsSum,

                CreditBalance = 0.0M,
                ActiveNotificationsCount = notificationsCount,
                SubId = bss.SubscriptionId
            };

            userUsageSummary.InitDerivedFields();

            return userUsageSummary;
        }

        /// <summary>
        /// In the co-admin view this gives 0. For the current period it caps the credits asked for
        /// at the user's stored balance, counting a missing or non-positive balance as 0; asking
        /// for 50 against a balance of 20 gives 20. For past periods it reads the credits recorded
        /// for that month through the invoices repository.
        /// </summary>
        private static decimal GetAppliedUserCredits(BillingSubscriptionUsageSummary bss, DateTime month, BillingDbContext db, bool isCoAdminSubsSummaryForUser,
           string userId, decimal creditstoApply)
        {
            decimal appliedUserCredits = 0.0M;
            if (isCoAdminSubsSummaryForUser)
            {
                return appliedUserCredits;
            }
            if (bss.IsCurrentPeriod)
            {
                UserCreditsData data = db.UserCredits.FirstOrDefault(x => x.UserId == userId);
                var creditBalance = data != null && data.CreditBalance > 0 ? data.CreditBalance : 0;
                appliedUserCredits = Math.Min(creditstoApply, creditBalance);
            }
            else
            {
                var invoiceRepo = new BillingInvoicesRepository(db);
                appliedUserCredits = invoiceRepo.GetUserCreditsForUser(userId, month);
            }
            return appliedUserCredits;
        }

        public UserCostSummary GetUserCostSummary(string userId, DateTime month, BillingDbContext db, List<string> subscriptionIds, string currencySymbol = null)
        {
            List<SubscriptionData> tenantSubscriptions = this.GetUserSubscriptions(userId, currencySymbol, month, db);

            // Explicit ids are added even when the tenant owns none, so an empty owned list
            // returns early only when no ids are given.
            if (subscriptionIds != null && subscriptionIds.Count != 0)
            {
                foreach (string sub in subscriptionIds)
                {
                    // The subscription is loaded together with its pricing profile, which the
                    // currency check below reads.
                    SubscriptionData subscriptionData = db.GetSubscriptionWithPricingProfile(sub);
                    bool isValid = true;
                    if (!string.IsNullOrEmpty(currencySymbol))
                    {
                        // The currency check compares the codes in upper case, so "usd" matches
                        // "USD".
                        isValid = subscriptionData.GetPricingProfile().ISOCurrencySymbol.ToUpper() == currencySymbol.ToUpper();
                    }

                    if (isValid)
                    {
                        tenantSubscriptions.Add(subscriptionData);;
                    }
                }
            }
            else if (tenantSubscriptions.Count() == 0)
            {
                return new UserCostSummary();
            }

            UserCostSummary costSummary = PaugUserCostSummaryGenerator.GetCostSummary(userId, month, tenantSubscriptions, db, subscriptionIds);

            //summary with credits
            decimal userCredits = costSummary.MonthlyPlanCreditsSum;
            decimal effectiveUserCredits = costSummary.EffectiveMonthlyPlanCreditsSum;

            //summary without user credits
            decimal totalUsageCost = costSummary.TotalUsageCost + costSummary.TotalAddOnAmount +
                                    costSummary.TotalMinimumMonthlyFee + costSummary.TotalOneTimeFee;

            //summary without user credits and tax
            decimal totalBillableCost = costSummary.TotalBillableCost + costSummary.TotalAddOnAmount +
                                      costSummary.TotalMinimumMonthlyFee + costSummary.TotalOneTimeFee;

            // Only TotalCost also includes the service catalog fee, and none of the three totals
            // includes tax. For example, a base cost of 100 with fees of 10 for add-ons, 5
            // minimum, 2 one-time and 3 catalog gives a TotalCost of 120.
            decimal totalCost = costSummary.TotalCost + costSummary.TotalAddOnAmount + costSummary.TotalMinimumMonthlyFee
                              + costSummary.TotalOneTimeFee + costSummary.TotalServiceCatalogFee;
            decimal totalTax = costSummary.TotalTaxAmount;

            var userCostSummary = new UserCostSummary()
            {
                Month = month,
                TotalCost = totalCost,
                TotalTaxAmount = totalTax,

                TotalAddOnAmount = costSummary.TotalAddOnAmount,
                TotalMinimumMonthlyFee = costSummary.TotalMinimumMonthlyFee,
                TotalOneTimeFee = costSummary.TotalOneTimeFee,
                TotalServiceCatalogFee = costSummary.TotalServiceCatalogFee,

                TotalBillableCost = totalBillableCost,
                TotalUsageCost = totalUsageCost,

                MonthlyPlanCreditsSum = userCredits,
                EffectiveMonthlyPlanCreditsSum = effectiveUserCredits
            };

            return userCostSummary;
        }

        private List<SubscriptionData> GetUserSubscriptions(string userId, string currencySymbol, DateTime month, BillingDbContext db)
        {
            var subs = db.GetAllTenantSubscriptionsForMonth(month, userId, includePricingProfile: true).ToList();

            // When month is the first day of a month, endDate is the first day of the next month.
            // That keeps every subscription created at any time up to the end of the month.
            DateTime endDate = month.AddMonths(1);
            List<SubscriptionData> subsCreatedInMonth = subs.Where(s => s.CreatedTime < endDate).ToList();

            if (string.IsNullOrEmpty(currencySymbol))
            {
                return subsCreatedInMonth;
            }

            // The currency comparison ignores case because both sides are upper-cased.
            return subsCreatedInMonth.Where(s => s.GetPricingProfile().ISOCurrencySymbol.ToUpper() == currencySymbol.ToUpper()).ToList();
        }
    }
}
