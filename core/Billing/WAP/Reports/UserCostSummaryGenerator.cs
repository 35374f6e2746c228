/*
 * Builds one user's total cost per currency for a period and records that user in shared report
 * state. GetUserCostSummaryOfAnUserForAPeriod opens a BillingDbContext from the repository factory
 * and selects the user's subscriptions that existed during the period.
 * UserResourceCostsCalculationHelper then computes resource costs and, when any fee or add-on
 * applies, fee costs. Per-currency totals are read back through ComputeTotalCostForUser. The
 * currency-to-user cost dictionary and the UserResourcesStatistics object are shared with the
 * caller and the helper and mutated here, so one generator accumulates results across successive
 * users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.Report;

namespace SelbeLix.Billing.WAP.Reports
{
    using SelbeLix.WAP.Billing.Persistence.Sql;
    using SelbeLix.WAP.Billing.Persistence.Sql.Data;

    internal class UserCostSummaryGenerator
    {
        private readonly ISelbeLixBillingRepositoryFactory repoFactory;
        /// <summary>
        /// Shared with the caller; per currency code, it maps each user to a running total that the
        /// helper writes and ComputeTotalCostForUser reads back.
        /// </summary>
        private readonly CurrencyCodeToUsersTotalCostsDict currencyToUserTotalCostDict;
        private readonly UserResourcesStatistics userResourcesStats;

        public UserCostSummaryGenerator(ISelbeLixBillingRepositoryFactory repoFactory, CurrencyCodeToUsersTotalCostsDict currencyToUserTotalCostDict, UserResourcesStatistics userResourcesStats)
        {
            this.repoFactory = repoFactory;
            this.currencyToUserTotalCostDict = currencyToUserTotalCostDict;
            this.userResourcesStats = userResourcesStats;
        }

        public CostPerCurrency GetUserCostSummaryOfAnUserForAPeriod(string userId, DateTime start, DateTime end,
            TimeInterval period, int noOfWeeks)
        {
            // The context is created per call and disposed when the method returns.
            using (var db = (BillingDbContext)repoFactory.Create())
            {
                // A subscription counts if it was created by the period end and is either not
                // deleted or was deleted no earlier than the period start, so it existed at some
                // point in the window.
                var subscriptionsOfUser = db.GetSubscriptions(s => s.AdminId == userId && (s.IsDeleted && start <= s.DeletedTime || !s.IsDeleted) && s.CreatedTime <= end).ToList();
                // Resource costs are computed only for these three services.
                var services = new List<string>() { "VirtualMachine", "CSP", "DatabaseCount" };

                var calcHelper = new UserResourceCostsCalculationHelper(userId, subscriptionsOfUser, currencyToUserTotalCostDict, userResourcesStats, db);

                calcHelper.ComputeCostForResourcesOfUser(end, period, services);              

                decimal monthlyFee = 0;
                SubscriptionAddOnData addOn = null;
                ISubscriptionData subscriptionOTF = null;

                // Each of the three fee lookups below is guarded separately. A failure logs only
                // the exception message and leaves its default of null or zero, which can cause
                // the fee branch below to be skipped.
                try
                {
                    subscriptionOTF = subscriptionsOfUser.FirstOrDefault(o => o.ShouldApplyOneTimeFee);
                }
                catch (Exception exp)
                {
                    var message = exp.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error getting user's onetime fee:\n {0}", message);
                }


                try
                {
                    // All minimum monthly fee rows for the user are summed; here the value only
                    // decides whether fee processing runs.
                    var minMonthlyBill = db.SubscriptionMinimumMonthlyFeeData.Where(m => m.AdminId == userId);
                    if (!minMonthlyBill.IsNullOrEmpty())
                    {
                        monthlyFee = minMonthlyBill.Sum(m => m.BillableMinimumMonthlyFee);
                    }
                }
                catch (Exception exp)
                {
                    var message = exp.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error getting user's minimum monthly fee:\n {0}", message);
                }

                try
                {
                    addOn = db.SubscriptionAddOns.FirstOrDefault(m => m.AdminId == userId);
                }
                catch (Exception exp)
                {
                    var message = exp.Message;
                    Log.WriteError("SelbeLix.WAP.Billing.Core", "Error getting user's addon fee:\n {0}", message);
                }

                // A nonzero minimum fee, any add-on, or any subscription flagged for a one-time
                // fee sends the user through fee processing; otherwise an empty ResourceDetails
                // carrying just the user id is recorded.
                if (monthlyFee != 0 || addOn != null || subscriptionOTF != null)
                {
                    calcHelper.UpdateCostForMonthlyFeeAndAddOns(start, period, noOfWeeks);
                }
                else
                {
                    var resourceDetails = new ResourceDetails { UserId = userId };
                    userResourcesStats.Resources.Add(resourceDetails);
                }

                // A user is added to Users at most once, even across repeated calls.
                if (!userResourcesStats.Users.Exists(u => u.Name == userId))
                {
                    userResourcesStats.Users.Add(new UserDetails { Name = userId });
                }
                var totalCostForUser = ComputeTotalCostForUser(userId, userResourcesStats.CurrencySymbols, currencyToUserTotalCostDict);

                if (totalCostForUser.Count == 0)
                {
                    foreach (var symbol in userResourcesStats.CurrencySymbols)
                    {
                        if (!totalCostForUser.ContainsKey(symbol))
                        {
                            totalCostForUser.Add(symbol, 0);
                        }
                    }
                }

                return totalCostForUser;
            }
        }

        /// <summary>
        /// For each currency symbol, ensures the shared dictionary has a user map and an entry for
        /// this user (created at zero), then copies that cost into the result; duplicate symbols
        /// are taken once. Example: symbols A and B, with the dictionary holding only A -&gt;
        /// {user: 10}, return {A: 10, B: 0} and leave B -&gt; {user: 0} in the dictionary.
        /// </summary>
        internal static CostPerCurrency ComputeTotalCostForUser(string userId, List<string> currencySymbols, CurrencyCodeToUsersTotalCostsDict currencyToUsersTotalCostsDict)
        {
            var userTotalCostPerCurrency = new CostPerCurrency();

            foreach (var currency in currencySymbols)
            {
                if (!currencyToUsersTotalCostsDict.ContainsKey(currency))
                {
                    currencyToUsersTotalCostsDict.Add(currency, new UserToCostDict());
                }
                var usersToBill = currencyToUsersTotalCostsDict[currency];
                if (!usersToBill.ContainsKey(userId))
                {
                    usersToBill.Add(userId, 0);
                }
                var cost = usersToBill[userId];
                if (!userTotalCostPerCurrency.ContainsKey(currency))
                {
                    userTotalCostPerCurrency.Add(currency, cost);
                }
            }

            return userTotalCostPerCurrency;
        }
    }
}
