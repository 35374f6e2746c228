/*
 * Writes per-currency daily cost rows for a billing dashboard from each month's current bill
 * totals, summed over all subscriptions. UpdatingDailySummaryCost is the entry point. With no
 * processed day on record it backfills history; when the last processed day is today it overwrites
 * that day's figures; otherwise it fills every day since. Within a range, stored costs climb from
 * the previous value toward the latest total and reach it on the last day. UpdateDailySummary
 * saves its zero rows early; everything else is saved by the one SaveChanges in
 * UpdatingDailySummaryCost.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    /// <summary>
    /// Works on one repository per run. The scheduler is used only for its stop flag, which ends
    /// the backfill loops early.
    /// </summary>
    internal class ReportsSummaryGenerator
    {
        private readonly Scheduler scheduler;
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;
        public ReportsSummaryGenerator(Scheduler scheduler, ISelbeLixBillingRepositoryFactory repoFactory)
        {
            this.scheduler = scheduler;
            _repoFactory = repoFactory;
        }
        /// <summary>
        /// Chooses one of three paths from the last processed day and writes nothing if the
        /// repository has neither a processed day nor billing history.
        /// </summary>
        public void UpdatingDailySummaryCost()
        {
            using (var db = _repoFactory.Create())
            {
                DateTime currentDate = DateTime.UtcNow;
                // Despite its name, currentMonth holds today's date at midnight;
                // GetDailySummaryCost reduces it to its month itself.
                DateTime currentMonth = currentDate.GetDateTimeAtMidNight();
                var updatedDailySummary = GetDailySummaryCost(currentMonth, db);
                DateTime? lastProcessedDate = db.GetLastProcessedDailySummaryTime();
                // The fallback to currentDate is never read, because the no-value case takes the
                // first branch.
                DateTime summaryProcessedDate = lastProcessedDate.HasValue ? lastProcessedDate.Value : currentDate;
                if (!lastProcessedDate.HasValue)
                {
                    UpdateDailySummaryForExistingBillingMonths(currentDate, db);
                }
                else if (summaryProcessedDate.IsOfSameDay(currentMonth))
                {
                    UpdateDailyCostSummary(updatedDailySummary, summaryProcessedDate, db);
                }
                else
                {
                    // Counts the days after the last processed one up to today. For example, last
                    // processed on the 12th at midnight and today the 15th gives 3, so
                    // AddDailyCostSummary writes the 13th, 14th and 15th.
                    int processedDays = (currentMonth - summaryProcessedDate).TotalDays.DoubleToInt();
                    AddDailyCostSummary(updatedDailySummary, summaryProcessedDate, processedDays, db);
                }
                // Also saves any backfill rows that were added before a stop request ended the
                // loops.
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Backfills history when no daily summary has been processed yet. It returns without
        /// writing if the repository has no earliest billing date.
        /// </summary>
        private void UpdateDailySummaryForExistingBillingMonths(DateTime currentDate, ISelbeLixBillingRepository db)
        {
            DateTime currentMonth = currentDate.GetDateTimeAtThisMonth();
            DateTime? earliestDate = db.GetEarliestDateInBillingHistory();
            if (!earliestDate.HasValue)
            {
                return;
            }
            // Gets the months from the earliest billing date onward, as the repository lists them.
            List<DateTime> monthsProcessed = db.GetMonthsTillCurrent(earliestDate, 24);
            // With two or fewer months, it ramps costs up from the earliest subscription date
            // instead of filling whole months.
            if (monthsProcessed.Count <= 2)
            {
                UpdateDailySummary(currentDate, db);
                return;
            }

            // Reverses the repository's order before filling the months.
            monthsProcessed.Reverse();
            foreach (DateTime month in monthsProcessed)
            {
                if(scheduler.IsStopping)
                {
                    return;
                }
                // The current month is filled only up to today; past months get every day.
                int day = month.IsOfSameMonth(currentMonth) ? currentDate.Day : month.GetDaysInMonth();
                AddDailySummaryCostForExistingMonths(month, day, db);
            }
        }
        /// <summary>
        /// Adds zero rows for each day of the earliest subscription's month before its creation
        /// day. It saves them so that AddDailyCostSummary can read the day before the creation day
        /// as its starting point. For example, a creation on the 10th and today the 15th writes
        /// zeros for the 1st to 9th, then passes the 9th and 6 days, so the 10th to 15th ramp from
        /// 0 to the full total (T/6, 2T/6, … T).
        /// </summary>
        private static void UpdateDailySummary(DateTime currentDate, ISelbeLixBillingRepository db)
        {
            var updatedDailySummary = GetDailySummaryCost(currentDate, db);
            // Assumes at least one subscription exists, since .Value is read without a check.
            DateTime startDate = db.GetEarliestSubscriptionCreatedDate().Value;
            startDate = startDate.GetDateTimeAtMidNight();
            for (int day = 1; day < startDate.Day; day++)
            {
                DateTime dayStartDate = new DateTime(startDate.Year, startDate.Month, day);
                DateTime dayEndDate = dayStartDate.GetDateTimeAtEndOfDay();
                foreach (var currencyWise in updatedDailySummary)
                {
                    db.AddBillingDailyCostData(dayStartDate, dayEndDate, decimal.Zero, currencyWise.Value.ISOCurrencySymbol, currencyWise.Value.CurrencySymbol);
                }
            }
            db.SaveChanges();
            startDate = startDate.AddDays(-1);
            currentDate = currentDate.GetDateTimeAtMidNight();
            int days = (currentDate - startDate).TotalDays.DoubleToInt();
            AddDailyCostSummary(updatedDailySummary, startDate, days, db);
        }
        /// <summary>
        /// Fills days 1 to day of one month with a straight-line share of that month's total. Day n
        /// stores CostPerDay / day × n. For example, 300 over 30 days stores 10 on the 1st and 300
        /// on the 30th.
        /// </summary>
        private void AddDailySummaryCostForExistingMonths(DateTime month, int day, ISelbeLixBillingRepository db)
        {
            var updatedDailySummary = GetDailySummaryCost(month, db);
            for (int currentDay = 1; currentDay <= day; currentDay++)
            {
                foreach (var currencyWise in updatedDailySummary)
                {
                    // Returns mid-month on a stop request, leaving the remaining days of that
                    // month unwritten.
                    if (scheduler.IsStopping)
                    {
                        return;
                    }
                    decimal cost = currencyWise.Value.CostPerDay / day;
                    string currencySymbo = currencyWise.Value.CurrencySymbol;
                    string ISOcurrencySymbol = currencyWise.Value.ISOCurrencySymbol;
                    DateTime dayStartTime = new DateTime(month.Year, month.Month, currentDay);
                    DateTime dayEndTime = dayStartTime.GetDateTimeAtEndOfDay();
                    db.AddBillingDailyCostData(dayStartTime, dayEndTime, cost * currentDay, ISOcurrencySymbol, currencySymbo);
                }
            }
        }
        /// <summary>
        /// Writes one row per currency for each of the days after startDate, using the rows stored
        /// for startDate as the base. costList carries each currency's last written value into the
        /// next day's step. A currency with no base row is spread as latest / remaining days.
        /// Example: 90 over 3 days stores 30, 45, then 90.
        /// </summary>
        private static void AddDailyCostSummary(Dictionary<string, DashboardDailyCostSummary> updatedDailySummary, DateTime startDate, int days, ISelbeLixBillingRepository db)
        {
            IEnumerable<IDashboardDailyCostSummary> previousDayResult = db.GetDailyCostSummaryForDay(startDate);
            // Keys are upper-cased so they match the upper-cased keys built by
            // GetDailySummaryCost.
            List<string> distinctedCurrencies = previousDayResult.Select(cs => cs.ISOCurrencySymbol.ToUpperInvariant()).Distinct().ToList();

            List<string> newCurrencies = new List<string>();
            Dictionary<string, decimal> costList = new Dictionary<string, decimal>();
            decimal newCost = decimal.Zero;
            for (int day = 1; day <= days; day++)
            {
                startDate = startDate.AddDays(1);
                DateTime endDate = startDate.GetDateTimeAtEndOfDay();
                foreach (var updatedCost in updatedDailySummary)
                {
                    decimal currlatestCost = updatedCost.Value.CostPerDay;
                    string currencySymbol = updatedCost.Value.CurrencySymbol;
                    if (distinctedCurrencies.Contains(updatedCost.Key))
                    {
                        var existingCostRecords = previousDayResult.FirstOrDefault(cs => cs.ISOCurrencySymbol.ToUpperInvariant() == updatedCost.Key.ToUpperInvariant());
                        // On day 1 the base is the stored row. Later days use the value written
                        // the day before, which AddOrUpdateCostList recorded.
                        decimal costPerPreviousDay = day == 1 ? existingCostRecords.CostPerDay : costList[updatedCost.Key];
                        // Compares to two decimals, so smaller differences keep the previous value
                        // unchanged.
                        if (Math.Round(currlatestCost, 2) != Math.Round(costPerPreviousDay, 2))
                        {
                            decimal additionalCost = currlatestCost - costPerPreviousDay;
                            // Adds a share of the change, split across the days still left in the
                            // range, the current one included: with 3 days and a change from 90
                            // to 120, day 1 stores 90 + 30 / 3 = 100.
                            newCost = costPerPreviousDay + additionalCost / (days - (day - 1));
                        }
                        else
                        {
                            // Because the remaining-days divisor is 1 on the last day, the latest
                            // cost is stored there whenever it differs.
                            newCost = costPerPreviousDay;
                        }
                        db.AddBillingDailyCostData(startDate, endDate, newCost, updatedCost.Key, currencySymbol);
                        AddOrUpdateCostList(updatedCost.Key, newCost, costList);
                    }
                    else if (newCurrencies.Contains(updatedCost.Key))
                    {
                        newCost = currlatestCost / (days - (day - 1));
                        db.AddBillingDailyCostData(startDate, endDate, newCost, updatedCost.Key, currencySymbol);
                    }
                    else
                    {
                        newCurrencies.Add(updatedCost.Key);
                        newCost = currlatestCost / (days - (day - 1));
                        // The first appearance also writes zero rows for the earlier days of
                        // startDate's month, with the computed cost on startDate itself.
                        AddNewDailyCostSummary(new Dictionary<string, DashboardDailyCostSummary> { { updatedCost.Key, new DashboardDailyCostSummary { StartTime = startDate, EndTime = endDate, CostPerDay = newCost, ISOCurrencySymbol = updatedCost.Key, CurrencySymbol = currencySymbol } } }, startDate, db);
                    }
                }
            }
        }
        /// <summary>
        /// Stores the cost just written for a currency, replacing the previous day's value.
        /// </summary>
        private static void AddOrUpdateCostList(string ISOcurrencySymbol, decimal currencyCost, Dictionary<string, decimal> costList)
        {
            if (costList.ContainsKey(ISOcurrencySymbol))
            {
                costList[ISOcurrencySymbol] = currencyCost;
                return;
            }
            costList.Add(ISOcurrencySymbol, currencyCost);
        }
        /// <summary>
        /// Handles a rerun on the already processed day. It overwrites the cost on the record
        /// returned for that day instead of adding a row. Currencies without such a record get a
        /// cost row for the day plus zero rows for the month's earlier days.
        /// </summary>
        private static void UpdateDailyCostSummary(Dictionary<string, DashboardDailyCostSummary> updatedDailySummary, DateTime startTime, ISelbeLixBillingRepository db)
        {
            IEnumerable<IDashboardDailyCostSummary> previousDayResult = db.GetDailyCostSummaryForDay(startTime);
            List<string> distinctedCurrencies = previousDayResult.Select(cs => cs.ISOCurrencySymbol.ToUpperInvariant()).Distinct().ToList();
            var newCurrenciesData = new Dictionary<string, DashboardDailyCostSummary>();
            foreach (var updatedCost in updatedDailySummary)
            {
                if (distinctedCurrencies.Contains(updatedCost.Key))
                {
                    var existingCostRecords = previousDayResult.FirstOrDefault(cs => cs.ISOCurrencySymbol.ToUpperInvariant() == updatedCost.Key.ToUpperInvariant());
                    existingCostRecords.CostPerDay = updatedCost.Value.CostPerDay;
                }
                else
                {
                    newCurrenciesData.Add(updatedCost.Key, new DashboardDailyCostSummary
                    {
                        StartTime = startTime,
                        EndTime = startTime.GetDateTimeAtEndOfDay(),
                        CostPerDay = updatedCost.Value.CostPerDay,
                        ISOCurrencySymbol = updatedCost.Value.ISOCurrencySymbol,
                        CurrencySymbol = updatedCost.Value.CurrencySymbol
                    });
                }
            }
            AddNewDailyCostSummary(newCurrenciesData, startTime, db);
        }

        /// <summary>
        /// Sums CurrentBillAmount over the month's subscriptions, grouped by upper-cased ISO
        /// currency. Subscriptions with no summary or no currency are skipped. For example, USD
        /// bills of 40 and 60 and a EUR bill of 25 give USD 100 and EUR 25. CostPerDay here holds
        /// that month total, not a per-day figure.
        /// </summary>
        private static Dictionary<string, DashboardDailyCostSummary> GetDailySummaryCost(DateTime month, ISelbeLixBillingRepository db)
        {
            DateTime currentMonth = month.GetDateTimeAtThisMonth();
            var subscriptions = db.GetAllSubscriptionsForMonth(currentMonth, includePricingProfile: true);
            var currencyWiseTotal = new Dictionary<string, DashboardDailyCostSummary>();
            // Credits are listed once and passed to every subscription's summary.
            List<UserCreditsInfo> allUserCredits = db.ListUserCredits();
            foreach (var subscription in subscriptions)
            {
                BillingSubscriptionUsageSummary usageSummary = db.GetSubscriptionSummaryForBillingHistory(subscription, subscription.GetPricingProfile(), currentMonth, allUserCredits, subscription.AdminId, isForTenant: false);
                if (usageSummary == null || usageSummary.ISOCurrencySymbol == null)
                {
                    continue;
                }
                string ISOSymbol = usageSummary.ISOCurrencySymbol.ToUpperInvariant();
                if (currencyWiseTotal.ContainsKey(ISOSymbol))
                {
                    currencyWiseTotal[ISOSymbol].CostPerDay += usageSummary.CurrentBillAmount;
                }
                else
                {
                    currencyWiseTotal.Add(ISOSymbol, new DashboardDailyCostSummary { StartTime = month, EndTime = month.GetDateTimeAtEndOfDay(), CurrencySymbol = usageSummary.CurrencySymbol.ToUpperInvariant(), CostPerDay = usageSummary.CurrentBillAmount, ISOCurrencySymbol = ISOSymbol });
                }
            }
            return currencyWiseTotal;
        }

        /// <summary>
        /// Writes rows for day 1 through currentMonth.Day of that date's month, for every currency
        /// given. Each row is zero except the last day, which gets CostPerDay. For example, a date
        /// on the 4th writes 0, 0, 0 and then the cost.
        /// </summary>
        private static void AddNewDailyCostSummary(Dictionary<string, DashboardDailyCostSummary> currencyWiseTotal, DateTime currentMonth,
            ISelbeLixBillingRepository db)
        {
            //Updating the previous days cost as 0 for new currencies
            for (int day = 1; day <= currentMonth.Day; day++)
            {
                DateTime dayStartTime = new DateTime(currentMonth.Year, currentMonth.Month, day);
                DateTime dayEndTime = dayStartTime.GetDateTimeAtEndOfDay();
                foreach (var item in currencyWiseTotal)
                {
                    decimal cost = day == currentMonth.Day ? item.Value.CostPerDay : decimal.Zero;
                    db.AddBillingDailyCostData(dayStartTime, dayEndTime, cost, item.Key, item.Value.CurrencySymbol);
                }
            }
        }
    }
}
