/*
 * Produces billing overviews and cost-burn reports for the current month. Each public method takes
 * the start of the current month from UTC now and asks a BillingHistoryRepository built on the
 * caller's context for history. A null history becomes an empty output object. The cost-burn
 * report takes one subscription's summary and projects a straight-line daily burn rate from the
 * days already elapsed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.CostBurnData;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators
{
    public class BillingOverviewGenerator
    {
        public BillingUsageSummaryListOut GenerateBillingOverviewSummary(string userId, List<string> coAdminSubIds, BillingDbContext db)
        {
            var currentMonth = DateTimeExtensions.GetDateTimeAtThisMonth(DateTime.UtcNow);
            var historyRepository = new BillingHistoryRepository(db);

            // get all the billing history till now
            var history = historyRepository.GetBillingHistoryForTenant(currentMonth, userId, coAdminSubIds);
            // Callers never get null here, because a missing history is replaced by an empty
            // summary list.
            if (history != null)
            {
                return history;
            }

            return new BillingUsageSummaryListOut();
        }

        /// <summary>
        /// Takes an explicit list of subscription ids, where the method above passes co-admin
        /// subscription ids to the tenant-level history query.
        /// </summary>
        public BillingUsageSummaryListOut GenerateBillingOverviewSummaryForSubscriptions(string userId, List<string> subscriptionIdsList, BillingDbContext db)
        {
            var currentMonth = DateTimeExtensions.GetDateTimeAtThisMonth(DateTime.UtcNow);
            var historyRepository = new BillingHistoryRepository(db);

            // get all the billing history till now
            var history = historyRepository.GetBillingHistoryForSubscriptions(currentMonth, userId, subscriptionIdsList);
            if (history != null)
            {
                return history;
            }

            return new BillingUsageSummaryListOut();
        }

        public CostBurnReportOut GenerateCostBurnRateForSubscription(string userId, string subscriptionId, BillingDbContext db)
        {
            var result = new CostBurnReportOut();

            var currentMonth = DateTimeExtensions.GetDateTimeAtThisMonth(DateTime.UtcNow);
            var historyRepository = new BillingHistoryRepository(db);

            // get all the billing history till now
            var history = historyRepository.GetBillingHistoryForSubscriptions(currentMonth, userId, new List<string>() { subscriptionId });
            if (history != null)
            {
                // History is requested for one subscription, but it is still looked up by id. If
                // it is absent, the result is returned with only default values.
                var subscriptionSummary = history.Subscriptions.FirstOrDefault(s => s.SubscriptionId == subscriptionId);
                if (subscriptionSummary == null)
                {
                    return result;
                }

                // current cost is the total cost of the subscription
                var currentCost = subscriptionSummary.TotalCost;
                var daysInMonth = DateTimeExtensions.GetDaysInMonth(currentMonth);
                // Remaining days come from the subscription's billing cycle, while daysInMonth is
                // the calendar length of the month. Both feed the elapsed-days figure used below.
                var remainingDays = subscriptionSummary.DaysRemainingInBillingCycle;

                result.AdminId = userId;
                result.SubscriptionId = subscriptionId;
                result.SubscriptionName = subscriptionSummary.SubscriptionName;
                result.TotalDaysInMonth = daysInMonth;
                result.RemainingDaysInMonth = remainingDays;
                result.ISOCurrencyCode = subscriptionSummary.ISOCurrencySymbol;
                result.CurrencySymbol = subscriptionSummary.CurrencySymbol;
                result.CurrentCost = currentCost;
                // Example: cost 300 with 30 days in the month and 20 remaining gives 10 elapsed
                // days. That is a rate of 30 per day and a forecast of 900.
                result.ForecastedCost = GetForecastCost(currentCost, daysInMonth, remainingDays);
                result.DailyCostBurnoutList = GetDailyBurnoutList(currentCost, daysInMonth, remainingDays);
            }

            return result;
        }

        /// <summary>
        /// Builds a cumulative cost curve with one entry per calendar day. Days after the elapsed
        /// count are flagged as forecast.
        /// </summary>
        private List<DailyCostBurnout> GetDailyBurnoutList(decimal currentCost, int daysInMonth, int remainingDays)
        {
            var daysSoFar = daysInMonth - remainingDays;
            // Divides by days elapsed; when remainingDays equals daysInMonth this is zero and
            // the rate is taken as zero instead.
            var burnRatePerDay = daysSoFar == 0 ? 0m : currentCost / daysSoFar;

            var list = new List<DailyCostBurnout>();

            for (int day = 1; day <= daysInMonth; day++)
            {
                // Each entry is the running total up to that day, not that day's spend. With a
                // rate of 30, day 10 is 300 and is not a forecast, while day 11 is 330 and is
                // flagged as a forecast.
                var amountPerDay = burnRatePerDay * day;
                var isForecastCost = (day > daysSoFar);
                list.Add(new DailyCostBurnout(day, amountPerDay, isForecastCost));
            }
            return list;
        }

        private decimal GetForecastCost(decimal currentCost, int daysInMonth, int remainingDays)
        {
            var daysSoFar = daysInMonth - remainingDays;
            // With no elapsed days, the current cost is returned unchanged as the forecast, which
            // avoids dividing by zero.
            if (daysSoFar == 0)
            {
                return currentCost;
            }
            var burnRatePerDay = currentCost / daysSoFar;
            var forecastCost = burnRatePerDay * daysInMonth;

            return forecastCost;
        }
    }
}
