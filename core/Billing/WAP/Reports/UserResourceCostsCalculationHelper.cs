/*
 * Adds one user's resource costs and monthly fees into a currency-to-user totals dictionary and
 * into per-resource entries on a UserResourcesStatistics object, both supplied by the caller. The
 * constructor captures the user's subscriptions and derives their ids.
 * ComputeCostForResourcesOfUser pairs each known resource name with a count helper and a cost
 * lookup. UpdateCostForMonthlyFeeAndAddOns records each subscription's minimum fee plus add-ons as
 * a per-week share. Neither method returns a value; each writes only into the objects it was
 * given.
 */
using SelbeLix.Billing.WAP.Reports.Helpers;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.Report;
using SelbeLix.WAP.Billing.Persistence.Sql;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.Billing.WAP.Reports
{
    internal class UserResourceCostsCalculationHelper
    {
        private readonly string userId;
        private readonly List<ISubscriptionData> allSubsOfUser;
        private readonly CurrencyCodeToUsersTotalCostsDict currencyToUserTotalCostDict;
        /// <summary>
        /// Ids are taken once here and reused as the filter for the VM and database counts and by
        /// the cost calculator.
        /// </summary>
        private readonly List<string> allSubIdsOfUser;
        private readonly UserResourcesStatistics userResourcesStats;
        private readonly BillingDbContext db;

        public UserResourceCostsCalculationHelper(
            string userId,
            List<ISubscriptionData> allSubsOfUser,
            CurrencyCodeToUsersTotalCostsDict currencyToUserTotalCostDict,
            UserResourcesStatistics userResourcesStats,
            BillingDbContext db)
        {
            this.userId = userId;
            this.allSubsOfUser = allSubsOfUser;
            this.allSubIdsOfUser = allSubsOfUser.Select(s => s.SubscriptionId).ToList();
            this.currencyToUserTotalCostDict = currencyToUserTotalCostDict;
            this.userResourcesStats = userResourcesStats;
            this.db = db;
        }

        public void ComputeCostForResourcesOfUser(DateTime end, TimeInterval period, List<string> resourcesOfUser)
        {
            ResourcePerUserCostCalculator resourceCostCalc = new ResourcePerUserCostCalculator(userId, allSubIdsOfUser, db);
            // A name other than VirtualMachine, CSP or DatabaseCount keeps quantity 0 and an empty
            // CostPerCurrency. That empty cost is still passed to the totals dictionary, but no
            // resource entry is made for it.
            foreach (var r in resourcesOfUser)
            {
                int quantity = 0;
                CostPerCurrency totalCost = new CostPerCurrency();
                string resource = r;
                switch (r)
                {
                    case "VirtualMachine":
                        // The VM and CSP counts use the period bounds, while the database count
                        // uses the separate end argument.
                        quantity = VirtualMachinesReportingHelper.GetVmsCount(true, period.StartDate, period.EndDate, this.db, this.allSubIdsOfUser);
                        totalCost = resourceCostCalc.GetCostPerCurrencyForResourceOfAnUser(r, period.StartDate, period.EndDate);
                        break;
                    case "CSP":
                        // The CSP count selects customers by userId rather than by the user's
                        // subscription ids.
                        quantity = CspReportingHelper.GetCspCount(period.StartDate, period.EndDate, this.userId, this.db);
                        totalCost = resourceCostCalc.GetCostPerCurrencyForResourceOfAnUser(r, period.StartDate, period.EndDate);
                        break;
                    case "DatabaseCount":
                        // DatabaseCount is reported under the name Database, but its cost is
                        // looked up under TotalAllottedSpace.
                        resource = "Database";
                        quantity = DatabasesReportingHelper.GetDbsCount(this.allSubIdsOfUser, end, db);
                        totalCost = resourceCostCalc.GetCostPerCurrencyForResourceOfAnUser("TotalAllottedSpace", period.StartDate, period.EndDate);
                        break;
                }
                this.currencyToUserTotalCostDict.AddOrUpdateFromCostOfAnUser(userId, totalCost);
                // A resource entry is made only for a nonzero count, so a cost with zero quantity
                // reaches the totals but gets no detail entry.
                if (quantity != 0)
                {
                    var symbols = this.userResourcesStats.CurrencySymbols;
                    ResourceDetailsUpdater.CreateOrUpdateResourceCost(this.userResourcesStats, userId, quantity, resource, totalCost, symbols);
                }
            }
        }

        /// <summary>
        /// For each subscription, the minimum monthly fee plus the month's add-ons is divided by
        /// noOfWeeks. For example, a fee of 100 plus add-ons of 20 over 4 weeks records 30.
        /// noOfWeeks must be nonzero, because decimal division by zero throws.
        /// </summary>
        public void UpdateCostForMonthlyFeeAndAddOns(DateTime start, TimeInterval period, int noOfWeeks)
        {
            foreach (var s in this.allSubsOfUser)
            {
                string subId = s.SubscriptionId;
                string plan = s.PlanName;
                // Resource label in the form "plan - subscriptionId".
                string planSubId = $"{plan} - {subId}";
                decimal addOnsAmount = 0;

                //This date range gets the addons purchased with in the month duration.
                var addOnsSummary = this.db.GetSubscriptionAddOnSummary(subId, start, start.AddMonths(1).AddSeconds(-1));
                var minimumMonthlyFees = this.db.GetUserMinimumMonthlyFee(subId, period.EndDate);
                if (minimumMonthlyFees.Count != 0 || addOnsSummary.Count != 0)
                {
                    addOnsAmount = addOnsSummary?.Select(i => i.BillableCost).Sum() ?? 0;
                    // The currency is the first fee key or, when there are no fees, the first
                    // add-on's CurrencySymbol. All add-ons are summed into that one currency
                    // whatever their own symbol.
                    string currency = minimumMonthlyFees.Count == 0 ? addOnsSummary.FirstOrDefault().CurrencySymbol : minimumMonthlyFees.FirstOrDefault().Key;
                    if (!minimumMonthlyFees.ContainsKey(currency))
                    {
                        minimumMonthlyFees[currency] = 0;
                    }

                    minimumMonthlyFees[currency] += addOnsAmount;
                    minimumMonthlyFees[currency] = minimumMonthlyFees[currency] / noOfWeeks;
                    this.currencyToUserTotalCostDict.AddOrUpdateFromCostOfAnUser(userId, minimumMonthlyFees);
                    var symbols = this.userResourcesStats.CurrencySymbols;
                    // Recorded with quantity 1 under the plan-subscription label.
                    ResourceDetailsUpdater.CreateOrUpdateResourceCost(this.userResourcesStats, userId, 1, planSubId, minimumMonthlyFees, symbols);
                }
            }
        }
    }
}
