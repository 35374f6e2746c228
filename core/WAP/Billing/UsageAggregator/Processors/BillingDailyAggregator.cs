/*
 * Rolls hourly billing records into per-day records and per-month running summaries, moving a
 * stored usage-id cursor forward on each run. DoProcessing reads the cursor from the state manager
 * and loads unprocessed hourly records in an id window of batch size, sorted by start time. It
 * passes each record to ProcessRecord, which finds or creates the matching daily record and then
 * calls ProcessForRunningSummary to fold the same record into its month summary. Both steps keep
 * per-batch lists, so records loaded or added earlier in the batch are found again in later
 * iterations. When the window yields nothing, the cursor jumps to just before the next unprocessed
 * id.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

using SelbeLix.WAP.Billing;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    internal class BillingDailyAggregator : AggregatorBase
    {
        /// <summary>
        /// Created anew in each DoProcessing run from that run's repository, and initialized with
        /// the batch time range before any record reaches ProcessForRunningSummary, which relies on
        /// it.
        /// </summary>
        private ResourceCreditCalculator _resourceCreditCalculator;

        public BillingDailyAggregator(JobProcessorBaseSettings settings, string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager,
            ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {

        }

        public BillingDailyAggregator(int batchSize, TimeSpan pollingInterval, TimeSpan errorBackoffInterval, string instanceIdentifier, TimeSpan isMasterExpiration,
            IStateManager stateManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(batchSize, pollingInterval, errorBackoffInterval, instanceIdentifier, isMasterExpiration, stateManager, repoFactory)
        {
        }

        /// <summary>
        /// Key under which this aggregator's cursor, the last usage id and a time, is read and
        /// written in the state manager.
        /// </summary>
        public static string StateName => typeof(BillingDailyAggregator).Name;

        internal override async Task<bool> DoProcessing()
        {
            // Captured once so the new-month check and the promotion month both come from the same
            // instant.
            var now = DateTime.UtcNow;
            // Adding free promotion months for a new month
            var isNewMonth = now.Day == 1;

            var monthlySummaryData = new Dictionary<string, int>();

            using (var db = RepoFactory.Create())
            {
                _resourceCreditCalculator = new ResourceCreditCalculator(db);

                if (isNewMonth)
                {
                    // Runs only on day 1 of a UTC month and passes the same time one month
                    // earlier, e.g. 1 March 08:00 becomes 1 February 08:00.
                    SubscriptionPromotionsHelper.AddSubscriptionPromotions(db, now.AddMonths(-1));
                }

                var sw = Stopwatch.StartNew();
                var isAnyRecordProcessed = false;
                // The starting value is the hourly processor's last processed time minus one hour,
                // clamped to the SQL datetime minimum so it can be stored. It survives only on the
                // empty-window path, and only when UpdateLastProcessedHourlyMaxTime leaves it
                // unchanged.
                var hourlyMax = stateManager.GetState(UsageRecordProcessor.StateName).LastProcessedTime;
                hourlyMax -= TimeSpan.FromHours(1);
                hourlyMax = DateTimeExtensions.Max(hourlyMax, SqlDateTime.MinValue.Value);
                var lastProcessedId = stateManager.GetState(StateName).LastUsageId;
                // The window covers ids strictly above the cursor up to cursor plus batch size,
                // e.g. cursor 1000 and batch 500 give ids 1001 to 1500. Ids in the window that are
                // already processed or flagged not ready are left out by the filter below.
                var maxIdToProcess = lastProcessedId + _batchSize;

                var spec = (Expression<Func<IBillingHourlyRecord, bool>>)
                 (record =>
                    record.Id > lastProcessedId
                    && record.Id <= maxIdToProcess
                    && !record.IsProcessed
                    && !record.IsNotReadyForProcessing);

                Func<IQueryable<IBillingHourlyRecord>, IOrderedQueryable<IBillingHourlyRecord>> sorting = records => records.OrderBy(r => r.StartTime);
                // No read limit is passed; the id window already bounds how many records are read.
                int? readLimit = null;

                var hourlyRecords = db.GetBillingHourlyRecords(spec, sorting, readLimit).ToList();

                if (hourlyRecords.Count > 0)
                {
                    var localData = new List<IBillingDailyRecord>();
                    var runningSummaryLocal = new List<IBillingMonthlyResourceSummary>();

                    // Reset so that ProcessRecord can raise it, through the ref argument, to the
                    // latest start date seen in this batch.
                    hourlyMax = SqlDateTime.MinValue.Value;

                    // Because the list is ordered by StartTime, the first element has the earliest
                    // start. The range passed to the calculator ends at the EndTime of the last
                    // element in that order.
                    var earliestStartTime = hourlyRecords.First().StartTime;
                    var latestEndTime = hourlyRecords.Last().EndTime;
                    _resourceCreditCalculator.Initialize(earliestStartTime, latestEndTime);

                    foreach (var hourlyRecordIn in hourlyRecords)
                    {
                        ProcessRecord(
                            hourlyRecordIn,
                            localData,
                            runningSummaryLocal,
                            db,
                            ref hourlyMax);
                    }

                    // Taken as the maximum Id, not the last element, because the list is ordered
                    // by time rather than by id.
                    var lastProcId = hourlyRecords.Max(hr => hr.Id);

                    stateManager.UpdateUsageState(StateName, lastProcId, hourlyMax);

                    db.SaveChanges();

                    isAnyRecordProcessed = true;
                }
                else
                {
                    // Nothing eligible in the window. The cursor moves to one below the next
                    // unprocessed id found beyond the window, e.g. cursor 1000, window end 1500,
                    // next unprocessed 4200 gives 4199. If none is found, the cursor stays at
                    // 1000.
                    var nextRecordId = FetchNextUnprocessedRecordId(db, lastProcessedId, maxIdToProcess);
                    UpdateLastProcessedHourlyMaxTime(db, ref hourlyMax, lastProcessedId, nextRecordId);

                    // Only the date part of the time is stored on this path.
                    stateManager.UpdateUsageState(StateName, nextRecordId, hourlyMax.Date);
                }

                sw.Stop();
                // Logged on both paths, so a run with an empty window logs a count of zero.
                LogRecordsProcessedInfo(hourlyRecords.Count, sw.Elapsed);

                // The work above is synchronous. The result is true only when the window held
                // records, and the caller receives it through a completed task.
                return await Task.FromResult(isAnyRecordProcessed);
            }
        }

        /// <summary>
        /// On a first run (cursor 0) it looks up the record at nextRecordId; otherwise it looks up
        /// the record at the current cursor. hourlyMax is replaced by that record's StartTime only
        /// when the record exists and the cursor actually advances. Otherwise the caller's value is
        /// kept.
        /// </summary>
        private static void UpdateLastProcessedHourlyMaxTime(ISelbeLixBillingRepository db, ref DateTime hourlyMax, long lastProcessedId, long nextRecordId)
        {
            var lastId = lastProcessedId == 0 ? nextRecordId : lastProcessedId;

            var lastProcessedRecordList = db.GetBillingHourlyRecords(record => record.Id == lastId, null, 1).ToList();

            if (lastProcessedRecordList.Count != 0 && lastProcessedId < nextRecordId)
            {
                hourlyMax = lastProcessedRecordList.First().StartTime;
            }
        }

        /// <summary>
        /// Returns lastProcessedId unchanged when no unprocessed record lies beyond the window.
        /// Otherwise it returns the first such record's Id minus one, so the next window starts
        /// exactly at that record.
        /// </summary>
        private static long FetchNextUnprocessedRecordId(ISelbeLixBillingRepository db, long lastProcessedId, long maxIdToProcess)
        {
            var nextUnprocessedRecordId = lastProcessedId;

            var unprocessedRecordList = db.GetBillingHourlyRecords(record => record.Id > maxIdToProcess && !record.IsProcessed, null, 1).ToList();

            if (unprocessedRecordList.Count != 0)
            {
                nextUnprocessedRecordId = unprocessedRecordList.First().Id - 1;
            }
            return nextUnprocessedRecordId;
        }

        /// <summary>
        /// Merges one hourly record into its daily record, then into the monthly running summary,
        /// and marks it processed. The ref argument carries the latest start date of the batch back
        /// to DoProcessing.
        /// </summary>
        private void ProcessRecord(
            IBillingHourlyRecord hourlyRecordIn,
            List<IBillingDailyRecord> localData,
            ICollection<IBillingMonthlyResourceSummary> runningSummaryLocal,
            ISelbeLixBillingRepository db,
            ref DateTime maxLastProcessed)
        {
            var pricingData = AggregatorAgentContext.GetPriceCache(db.DbSetting).MeteredResourcePricingData[hourlyRecordIn.MeteredResourcePricingDataId];

            // The hourly record's billable cost is set here, before CreateNewBillingDailyData
            // copies it and ProcessForRunningSummary reads it as the charge.
            MeteredResourcePriceCache.SetHourlyBillableCost(pricingData, hourlyRecordIn, hourlyRecordIn.PricingProfileHierarchy);

            var recordStartDate = hourlyRecordIn.StartTime.Date;

            if (recordStartDate > maxLastProcessed)
            {
                maxLastProcessed = recordStartDate;
            }

            // The batch list is searched first, so several hours of the same day within one batch
            // accumulate into one daily record. The repository is queried only when the list has
            // no match, and a hit is cached in the list.
            IBillingDailyRecord matchingBillingDailyRecord = localData.FirstOrDefault(BillingRecordBase.AreBasicallyEqual<IBillingDailyRecord>(hourlyRecordIn, recordStartDate));

            if (matchingBillingDailyRecord == null)
            {
                matchingBillingDailyRecord = db.GetBillingDailyRecords(BillingRecordBase.AreBasicallyEqualExpression<IBillingDailyRecord>(hourlyRecordIn, recordStartDate)).FirstOrDefault();

                if (matchingBillingDailyRecord != null)
                {
                    localData.Add(matchingBillingDailyRecord);
                }
            }

            if (matchingBillingDailyRecord == null)
            {
                matchingBillingDailyRecord = CreateNewBillingDailyData(hourlyRecordIn, pricingData, recordStartDate);

                matchingBillingDailyRecord = db.AddBillingDailyRecord(matchingBillingDailyRecord);
                localData.Add(matchingBillingDailyRecord);
            }
            else
            {
                // A daily record already marked processed rejects the hour. The hourly record is
                // flagged as an error and as processed, and the return skips the running summary.
                if (matchingBillingDailyRecord.IsProcessed)
                {
                    hourlyRecordIn.IsError = true;
                    hourlyRecordIn.IsProcessed = true;
                    hourlyRecordIn.ErrorText = string.Format("Matching BillingDailyRecords record id: {0} has already been processed. Please fix the issue.", matchingBillingDailyRecord.Id);
                    return;
                }

                // A daily record takes at most 24 hourly contributions: Count 23 accepts one more
                // and becomes 24, while Count 24 rejects the next. Both costs are recomputed from
                // the accumulated units rather than by adding hourly costs.
                if (matchingBillingDailyRecord.Count + 1 <= 24)
                {
                    matchingBillingDailyRecord.Units += hourlyRecordIn.Units;
                    matchingBillingDailyRecord.Cost = MeteredResourcePriceCache.CalculateCost(pricingData, matchingBillingDailyRecord.Units, hourlyRecordIn.PricingProfileHierarchy,
                        hourlyRecordIn.MarkupPercent);

                    matchingBillingDailyRecord.BillableUnits += hourlyRecordIn.BillableUnits;
                    matchingBillingDailyRecord.BillableCost = MeteredResourcePriceCache.CalculateCost(pricingData, matchingBillingDailyRecord.BillableUnits, hourlyRecordIn.PricingProfileHierarchy,
                        hourlyRecordIn.MarkupPercent);
                    matchingBillingDailyRecord.Count += 1;
                }
                else
                {
                    // The over-limit hour is flagged as an error, but it is not returned early. It
                    // still flows into the running summary and is marked processed below.
                    hourlyRecordIn.ErrorText = "Received more than 24 counts for hourly records in a day, ignoring this record.";
                    hourlyRecordIn.IsError = true;
                }
            }

            ProcessForRunningSummary(hourlyRecordIn, runningSummaryLocal, recordStartDate, db, pricingData);

            hourlyRecordIn.IsProcessed = true;
        }

        /// <summary>
        /// Seeds a daily record from one hourly record with Count 1. StartTime and EndTime are both
        /// the day's date at midnight, which is part of the key used by the match lookups above.
        /// </summary>
        private static BillingDailyData CreateNewBillingDailyData(IBillingHourlyRecord hourlyRecordIn, IMeteredResourcePricingData pricing, DateTime recordStartDate)
        {
            var dailyDataRecord = new BillingDailyData(
                                        hourlyRecordIn.SubscriptionId,
                                        hourlyRecordIn.ProviderName,
                                        hourlyRecordIn.ServiceType,
                                        hourlyRecordIn.ResourceId,
                                        hourlyRecordIn.MeteredResourceName)
            {
                Units = hourlyRecordIn.Units,
                Cost = hourlyRecordIn.Cost,
                BillableUnits = hourlyRecordIn.BillableUnits,
                BillableCost = hourlyRecordIn.BillableCost,
                Count = 1,
                Properties = hourlyRecordIn.Properties,
                StartTime = recordStartDate,
                EndTime = recordStartDate,
                MeteredResourcePricingDataId = hourlyRecordIn.MeteredResourcePricingDataId,
                MeteredResourceDisplayName = pricing.MeteredResourceDisplayName,
                PricingProfileHierarchy = hourlyRecordIn.PricingProfileHierarchy,
                MarkupPercent = hourlyRecordIn.MarkupPercent
            };

            return dailyDataRecord;
        }

        private void ProcessForRunningSummary(
            IBillingHourlyRecord hourlyRecordIn,
            ICollection<IBillingMonthlyResourceSummary> runningSummaryLocal,
            DateTime recordStartDate,
            ISelbeLixBillingRepository db,
            IMeteredResourcePricingData pricing)
        {
            // taking load time to be the end time of hour record, to handle >24 hour case.
            var loadingTime = hourlyRecordIn.EndTime;

            DateTime month = new DateTime(recordStartDate.Year, recordStartDate.Month, 1);
            // The minimum monthly fee is read through the repository for every record. It sets a
            // floor on Cost and BillableCost of the summary.
            var minimumMonthlyFee = db.GetMeteredPricingData(pricing.Id).MinimumMonthlyFee;
            // Captured before the credit calculator is called, so a new summary's UsageCost uses
            // this value.
            var charge = hourlyRecordIn.BillableCost;

            // The unit credit is tried first; the cost credit is tried only when no unit credit
            // was applied.
            if (!_resourceCreditCalculator.ApplyResourceUnitCreditIfAvailable(hourlyRecordIn, pricing, db))
            {
                _resourceCreditCalculator.ApplyResourceCostCreditIfAvailable(hourlyRecordIn, pricing, db);
            }

            // Summaries are keyed by subscription, pricing data id and month start.
            // SingleOrDefault throws if the list holds more than one match.
            var localData = runningSummaryLocal.SingleOrDefault(
                d => d.StartTime == month &&
                d.SubscriptionId == hourlyRecordIn.SubscriptionId &&
                d.MeteredResourcePricingDataId == hourlyRecordIn.MeteredResourcePricingDataId);

            if (localData == null)
            {
                localData = db.GetBillingMonthlyRunningSummary(d => d.StartTime == month &&
                d.SubscriptionId == hourlyRecordIn.SubscriptionId &&
                d.MeteredResourcePricingDataId == hourlyRecordIn.MeteredResourcePricingDataId).SingleOrDefault();
                if (localData != null)
                {
                    runningSummaryLocal.Add(localData);
                }
            }

            // On a new summary, Cost and BillableCost are floored at the minimum monthly fee. Both
            // are recomputed further below anyway.
            if (localData == null)
            {
                localData = new BillingMonthlyRunningSummaryData
                {
                    SubscriptionId = hourlyRecordIn.SubscriptionId,
                    ProviderName = hourlyRecordIn.ProviderName,
                    ServiceType = hourlyRecordIn.ServiceType,
                    MeteredResourceName = hourlyRecordIn.MeteredResourceName,
                    MeteredResourceDisplayName = pricing.UnitDisplayName,

                    Units = hourlyRecordIn.Units,
                    Cost = Math.Max(hourlyRecordIn.Cost, minimumMonthlyFee),
                    BillableUnits = hourlyRecordIn.BillableUnits,
                    UsageCost = charge,
                    BillableCost = Math.Max(charge, minimumMonthlyFee),
                    IsMinimumMonthlyFeeApplied = charge.IsApproximatelyEquals(minimumMonthlyFee),

                    Count = 1,

                    StartTime = month,
                    EndTime = loadingTime,
                    ProcessedTime = SqlDateTime.MinValue.Value,
                    MeteredResourcePricingDataId = hourlyRecordIn.MeteredResourcePricingDataId,
                    PricingProfileHierarchy = hourlyRecordIn.PricingProfileHierarchy
                };

                // The new object is added to the repository only when no summary with this key
                // exists. Either way it goes into the batch list below, so later records of this
                // batch update that object.
                var existingData = db.IsAnyBillingMonthlyRunningSummary(
                    i => i.SubscriptionId == hourlyRecordIn.SubscriptionId &&
                    i.MeteredResourcePricingDataId == hourlyRecordIn.MeteredResourcePricingDataId &&
                    i.StartTime == month);

                if (!existingData)
                {
                    localData = db.AddRunningSummary(localData);
                }
                else
                {
                    // In-order for these scenario to occur two different pricing profiles will have to return MeteredResourcePricingDataId.
                    var msg = $"The MeteredResourcePricingDataId for current subscription for this month is already present in DB. " +
                        $"SubscriptionId: {localData.SubscriptionId} | MeteredResourcePricingDataId: {localData.MeteredResourcePricingDataId} | " +
                        $"StartTime: {localData.StartTime}\nSo not adding it again.";
                    Common.Log.WriteWarning(nameof(UsageEventsProcessor), msg);
                }

                runningSummaryLocal.Add(localData);
            }
            else
            {
                // Units and BillableUnits are accumulated. Cost is recomputed from the total units
                // and floored at the minimum fee.
                localData.Units += hourlyRecordIn.Units;
                localData.BillableUnits += hourlyRecordIn.BillableUnits;
                var aggCost = MeteredResourcePriceCache.CalculateCost(pricing, localData.Units, hourlyRecordIn.PricingProfileHierarchy, hourlyRecordIn.MarkupPercent);
                localData.Cost = Math.Max(aggCost, minimumMonthlyFee);

                localData.Count += 1;
            }

            // Counted from the month of the record's start time, e.g. 720 for a 30-day month.
            int hoursInMonth = hourlyRecordIn.StartTime.GetHoursInMonth();

            // free promotion is given monthly based and should reset every month at start of billibg period
            var MonthlyUnitsAllowed = pricing.MonthlyUnitCredits * hoursInMonth;

            // The units allowed are the per-hour unit credit times the hours in the month, plus
            // the monthly promotion units. With 1 unit per hour in a 30-day month and 100
            // promotion units, 820 units are free.
            double promotionApplied = (double)_resourceCreditCalculator.GetResourceCreditAllocationForMonth(
                                    localData.SubscriptionId, pricing.ServiceType, pricing.ProviderName, pricing.MeteredResourceName,
                                    localData.StartTime, ResourceCreditType.Monthly);

            double UnitsAllowed = MonthlyUnitsAllowed + promotionApplied;
            // With 820 units allowed, 900 total units give 80 chargeable units, while 700 give
            // minus 120, which is clamped to 0 below.
            double chargeableUnits = localData.Units - UnitsAllowed;

            localData.EndTime = loadingTime;
            // This replaces the BillableUnits summed above with the post-credit figure for the
            // whole month so far.
            localData.BillableUnits = chargeableUnits < 0 ? 0.0 : chargeableUnits;

            // A fixed-cost credit for the month is subtracted from the usage cost below.
            var apiCost = _resourceCreditCalculator.GetResourceCreditAllocationForMonth(localData.SubscriptionId, pricing.ServiceType, pricing.ProviderName,
                    pricing.MeteredResourceName, localData.StartTime, ResourceCreditType.FixedCost);

            var cost = 0m;
            // Example: a usage cost of 50 with a credit of 20 gives 30, which a minimum fee of 40
            // lifts to 40. The minimum-fee flag compares the pre-credit usage cost with the fee,
            // not the final billable cost.
            localData.UsageCost = cost = MeteredResourcePriceCache.CalculateCost(pricing, localData.BillableUnits, hourlyRecordIn.PricingProfileHierarchy, hourlyRecordIn.MarkupPercent);
            var billableCost = cost - apiCost;

            localData.BillableCost = Math.Max(billableCost, minimumMonthlyFee);
            localData.IsMinimumMonthlyFeeApplied = cost.IsApproximatelyEquals(minimumMonthlyFee);
        }
    }
}
