/*
 * Keeps a per-subscription daily cost table filled from billing-cycle history.
 * UpdateDailyTenantCostReport reads the stored state for this generator and picks one of three
 * paths. On the first run it writes zero-cost rows for the earlier days of the current month. When
 * the last seen time falls on today it refreshes today's row, and otherwise it writes a row for
 * each day since the last processed time. AddOrUpdateDailyTenantCost handles each day in its own
 * context and transaction. In the first-run and catch-up paths, the state is updated only if the
 * scheduler is not stopping once all days are written.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.DataContracts.DailyTenantCostReport;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    internal class DailyTenantCostReportGenerator
    {

        private readonly Scheduler scheduler;
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;
        private readonly IStateManager _stateManager;

        public static readonly string LogSourceName = nameof(DailyTenantCostReportGenerator);

        public DailyTenantCostReportGenerator(Scheduler scheduler, ISelbeLixBillingRepositoryFactory repoFactory, IStateManager stateManager)
        {
            this.scheduler = scheduler;
            _repoFactory = repoFactory;
            _stateManager = stateManager;
        }

        public static string StateName => $"{nameof(DailyTenantCostReportGenerator)}";

        public void UpdateDailyTenantCostReport()
        {
            var currentDate = DateTime.UtcNow;

            var currentDateTimeAtMidNight = currentDate.GetDateTimeAtMidNight();
            
            var stateData = _stateManager.GetState(StateName);
            var lastProcessedTime = stateData.LastProcessedTime;
            var lastSeenTime = stateData.LastSeenTime ?? currentDateTimeAtMidNight;

            // A stop request at this point comes before any work and leaves the state untouched,
            // so the next run starts from the same point.
            if (scheduler.IsStopping) return;

            // A LastProcessedTime equal to the SQL minimum date marks a generator that has never
            // run.
            if (lastProcessedTime == System.Data.SqlTypes.SqlDateTime.MinValue.Value)
            {
                //Process current month records
                WriteLogStart("Processing records for current month");
                // Example: for a run on the 14th, days is 13. The loop then writes rows for the 13
                // days following lastProcessedTimeUtc, each with all amounts set to zero.
                var days = currentDateTimeAtMidNight.Day - 1;
                var lastProcessedTimeUtc = currentDateTimeAtMidNight.GetDateTimeAtThisMonth().AddDays(-1);

                AddDailyTenantCostReport(lastProcessedTimeUtc, days, true);
                if (scheduler.IsStopping) return;
                // The state is not updated when stopping, so an interrupted first run is repeated
                // in full next time.
                _stateManager.UpdateUsageState(StateName, 0,
                    currentDateTimeAtMidNight.AddDays(-1), currentDate.AddDays(-1));
                WriteLogComplete("Processed records for current month");
            }
            else if (lastSeenTime.AddHours(1) < currentDate)
            {
                if (lastSeenTime.IsOfSameDay(currentDateTimeAtMidNight))
                {
                    //Current day, refresh cost
                    WriteLogStart("Processing records for current day");
                    // Today's row runs from midnight to the end of the day and is overwritten on
                    // each refresh.
                    AddOrUpdateDailyTenantCost(currentDateTimeAtMidNight, currentDateTimeAtMidNight.GetDateTimeAtEndOfDay());
                    _stateManager.UpdateUsageState(StateName, 0, currentDateTimeAtMidNight, currentDate);
                    WriteLogComplete("Processed records for current day");
                }
                else
                {
                    WriteLogStart("Processing records for previous day(s)");
                    // Example: a last processed time of midnight two days ago gives 2. Rows are
                    // then written for the next two days, the second of which is today.
                    var days = (currentDateTimeAtMidNight - lastProcessedTime).TotalDays.DoubleToInt();
                    AddDailyTenantCostReport(lastProcessedTime, days);
                    if (scheduler.IsStopping) return;
                    _stateManager.UpdateUsageState(StateName, 0, currentDateTimeAtMidNight, currentDate);
                    WriteLogComplete("Processing records for previous day(s)");
                }
            }
        }

        private void AddDailyTenantCostReport(DateTime lastProcessedTime, int days, bool setCostToZero = false)
        {
            // Day i starts i days after lastProcessedTime, so the day at lastProcessedTime itself
            // is never rewritten here.
            for (var i = 1; i <= days; i++)
            {
                var dailyStartTime = lastProcessedTime.AddDays(i);
                var dailyEndTime = dailyStartTime.GetDateTimeAtEndOfDay();

                AddOrUpdateDailyTenantCost(dailyStartTime, dailyEndTime, setCostToZero);
            }
        }

        /// <summary>
        /// Reads the billing history of the whole year and month of startDate and writes one row
        /// per subscription for the given window. Every day of a month therefore carries that
        /// month's totals as they stand when the row is written.
        /// </summary>
        private void AddOrUpdateDailyTenantCost(DateTime startDate, DateTime endDate, bool setCostToZero = false)
        {
            using (var db = _repoFactory.Create())
            {
                using (var tr = db.BeginTransaction())
                {
                    // Returning here, or when no history exists, disposes the transaction without
                    // a commit, so nothing is written for this day.
                    if (scheduler.IsStopping) return;

                    var repo = new DailyTenantCostReportRepository(db);

                    var bhRepo = new BillingHistoryRepository(db);

                    var data = bhRepo.GetBillingHistoryForBillingCycle(new BillingCyclePeriodInput
                    {
                        Year = startDate.Year,
                        Month = startDate.Month,
                        IsIncludeAllSubscriptions = false
                    });

                    if (data == null) return;

                    foreach (var sub in data.Subscriptions)
                    {
                        // The currency code is upper-cased. With setCostToZero, only the five
                        // amounts become zero; the scope and currency still come from the
                        // subscription.
                        repo.AddOrUpdateDailyTenantCost(new DailyTenantCostReportIn
                        {
                            StartTime = startDate,
                            EndTime = endDate,
                            ScopeTypeEnum = ScopeTypeEnum.Subscription,
                            ScopeId = sub.SubscriptionId,
                            ISOCurrencyCode = sub.ISOCurrencySymbol.ToUpper(),
                            CurrencySymbol = sub.CurrencySymbol,
                            ActualTotalCost = setCostToZero ? decimal.Zero : sub.TotalCost,
                            TotalCredits = setCostToZero ? decimal.Zero : sub.TotalIncludedOfferCredits,
                            TaxAmount = setCostToZero ? decimal.Zero : sub.TaxAmount,
                            UserCredits = setCostToZero ? decimal.Zero : sub.CreditBalance,
                            BillableCost = setCostToZero ? decimal.Zero : sub.CurrentBillAmount
                        });
                    }

                    db.SaveChanges();

                    tr.Commit();
                }
            }
        }

        [ExcludeFromCodeCoverage]
        private static void WriteLogStart(string message)
        {
            Log.WriteInfo(LogSourceName, $"{nameof(DailyTenantCostReportGenerator)}: Started. \n{message}.");
        }

        [ExcludeFromCodeCoverage]
        private static void WriteLogComplete(string message)
        {
            Log.WriteInfo(LogSourceName, $"{nameof(DailyTenantCostReportGenerator)}: Completed. \n{message}.");
        }
    }
}
