/*
 * Rolls daily billing records up into per-month records, one batch per DoProcessing call. Each run
 * reads a window of record ids after the id stored in this aggregator's state. Only unprocessed
 * daily records that start before a cutoff are taken: the cutoff is the daily aggregator's last
 * processed time minus a catch-up margin. Each daily record is folded into a matching monthly
 * record. That record is looked up first in a per-run list, then in the repository, and is created
 * if neither has it. The stored id and time are then advanced and the changes saved.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;

    using Persistence.Sql;
    using Settings;

    using Common.Contracts;
    using Common;

    using System.Data.SqlTypes;

    internal class BillingMonthlyAggregator : AggregatorBase
    {
        // daily aggregation is catching up to current time, how much time behind monthly aggregation should remain?
        private int dailyUsageCatchupDays = 2;
        public BillingMonthlyAggregator(BillingMonthlyAggregatorSettings settings, string instanceIdentifier,
            IStateManager stateManager, Common.Agent.IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            // The margin comes from settings through TryParseInt, with 2 passed as its default,
            // replacing the field's initial value.
            this.dailyUsageCatchupDays = settings.DailyUsageCatchupDays.TryParseInt(2);
        }

        public BillingMonthlyAggregator(
            int batchSize,
            TimeSpan pollingInterval,
            TimeSpan errorBackoffInterval,
            string instanceIdentifier, TimeSpan isMasterExpiration,
            IStateManager stateManager,
            ISelbeLixBillingRepositoryFactory repoFactory)
            : base(batchSize, pollingInterval, errorBackoffInterval, instanceIdentifier, isMasterExpiration, stateManager, repoFactory)
        {
        }

        /// <summary>
        /// Key under which this aggregator's progress (last usage id and last processed time) is
        /// kept in the state manager; `new` hides the base class member.
        /// </summary>
        public new static string StateName { get { return typeof(BillingMonthlyAggregator).Name; } }

        internal override async Task<bool> DoProcessing()
        {
            using (var db = this.RepoFactory.Create())
            {
                Stopwatch swatch = Stopwatch.StartNew();
                bool hadDataToProcess = false;

                // The daily aggregator's progress bounds this one. For example, if daily
                // aggregation has reached the 10th at 06:00 with a 2-day margin, only daily
                // records starting before the 8th at 06:00 are taken.
                DateTime dailyMax = this.stateManager.GetState(BillingDailyAggregator.StateName).LastProcessedTime;
                dailyMax -= TimeSpan.FromDays(this.dailyUsageCatchupDays);              

                IState lastProcessedIdData = this.stateManager.GetState(StateName);

                long lastProcessedId = lastProcessedIdData.LastUsageId;
                // The window is counted in ids, not records, so gaps in the id sequence make a
                // batch smaller than the batch size.
                long maxIdToProcess = lastProcessedId + this._batchSize;

                Expression<Func<IBillingDailyRecord, bool>> query =
                    record =>
                    record.Id > lastProcessedId
                    && record.Id <= maxIdToProcess
                    && record.IsProcessed == false
                    && record.StartTime < dailyMax;

                // Records are folded in start-time order rather than id order.
                Func<IQueryable<IBillingDailyRecord>, IOrderedQueryable<IBillingDailyRecord>> orderBy =
                    records => records.OrderBy(r => r.StartTime);

                List<IBillingDailyRecord> dailyUsageToProcess =
                    db.GetBillingDailyRecords(query, orderBy).ToList();


                if (dailyUsageToProcess.Count > 0)
                {
                    var localData = new List<IBillingMonthlyRecord>();
                    // The floor of the SQL datetime range is the starting value, so the first
                    // record's month key always replaces it.
                    DateTime maxLastProcessed = SqlDateTime.MinValue.Value;

                    // The stored id is set from the highest id read, not the count of records.
                    long maxIdProcessed = dailyUsageToProcess.Max(dl => dl.Id);
                    // The stored id stays before an unprocessed record that is held back, so it is
                    // read again once it is old enough.
                    var heldBack = db.GetBillingDailyRecords(record => record.Id > lastProcessedId && record.Id < maxIdProcessed
                        && record.IsProcessed == false && record.StartTime >= dailyMax, records => records.OrderBy(r => r.Id), 1).ToList();
                    if (heldBack.Count > 0)
                        maxIdProcessed = heldBack.First().Id - 1;

                    // The same localData list is passed to every call. A later daily record for
                    // the same month therefore finds the monthly record added or loaded earlier in
                    // this batch, including one not yet saved.
                    foreach (IBillingDailyRecord recordIn in dailyUsageToProcess)
                        ProcessRecord(recordIn, localData, db, ref maxLastProcessed);

                    // State is updated before SaveChanges. The stored time is the latest month key
                    // seen in the batch.
                    this.stateManager.UpdateUsageState(StateName, maxIdProcessed, maxLastProcessed);
                    db.SaveChanges();

                    hadDataToProcess = true;
                }
                else
                {
                    // With nothing to aggregate, the stored time is derived from the cutoff date
                    // instead.
                    lastProcessedIdData.LastProcessedTime = dailyMax.Date.GetDateTimeAtThisMonth();

                    // This keeps the stored time inside the range SQL datetime can hold, for
                    // example when the cutoff lies near DateTime.MinValue.
                    if (lastProcessedIdData.LastProcessedTime < SqlDateTime.MinValue.Value)
                        lastProcessedIdData.LastProcessedTime = SqlDateTime.MinValue.Value;

                    // When the id window holds nothing eligible, the stored id moves to just
                    // before the next unprocessed record, so a gap in ids wider than the batch
                    // size does not stall the job and a held-back record is not passed. If there
                    // is no such record, the id stays as it is and the same window is tried again
                    // next run.
                    lastProcessedId = FetchNextUnprocessedRecordId(
                        db, lastProcessedId, maxIdToProcess, dailyMax);

                    this.stateManager.UpdateUsageState(
                        StateName, lastProcessedId, lastProcessedIdData.LastProcessedTime);
                }

                swatch.Stop();
                LogRecordsProcessedInfo(dailyUsageToProcess.Count, swatch.Elapsed);
                // True tells the caller this run found records to aggregate.
                return await Task.FromResult(hadDataToProcess);
            }
        }

        /// <summary>
        /// Finds the lowest-id unprocessed daily record after the stored id, whatever its start
        /// time, and returns one less than its id. If there is none, it returns the stored id
        /// unchanged.
        /// </summary>
        private static long FetchNextUnprocessedRecordId(
            ISelbeLixBillingRepository db, long lastProcessedId, long maxIdToProcess, DateTime dailyMax)
        {
            List<IBillingDailyRecord> firstUnprocessedRecord =
                db.GetBillingDailyRecords(
                    usageData =>
                    usageData.Id > lastProcessedId
                    && usageData.IsProcessed == false, records => records.OrderBy(r => r.Id), 1).ToList();

            if (firstUnprocessedRecord.Count > 0)
                lastProcessedId = firstUnprocessedRecord.First().Id - 1;

            return lastProcessedId;
        }

        /// <summary>
        /// Folds one daily record into its monthly record and marks the daily record processed.
        /// maxLastProcessed is raised to this record's month key even when the record ends up
        /// flagged as an error.
        /// </summary>
        private static void ProcessRecord(
            IBillingDailyRecord dailyRecordIn,
            ICollection<IBillingMonthlyRecord> localData,
            ISelbeLixBillingRepository db, ref DateTime maxLastProcessed)
        {
            // This month-derived time serves as the key for matching a monthly record, together
            // with the daily record's identifying fields.
            DateTime recordStartTime = dailyRecordIn.StartTime.GetDateTimeAtThisMonth();

            decimal minMonthlyFee =
                db.GetMeteredPricingData(dailyRecordIn.MeteredResourcePricingDataId).MinimumMonthlyFee;

            if (recordStartTime > maxLastProcessed)
                maxLastProcessed = recordStartTime;

            DateTime recordEndTime = dailyRecordIn.EndTime;

            IBillingMonthlyRecord monthlyRecord =
                localData.FirstOrDefault(BillingRecordBase.AreBasicallyEqual<IBillingMonthlyRecord>(dailyRecordIn, recordStartTime));

            if (monthlyRecord == null)
            {
                monthlyRecord =
                    db.GetBillingMonthlyRecords(BillingRecordBase.AreBasicallyEqualExpression<IBillingMonthlyRecord>(dailyRecordIn, recordStartTime))
                    .FirstOrDefault();

                // A monthly record loaded from the repository has its billable cost recomputed
                // against the current minimum fee before it is cached and added to.
                if (monthlyRecord != null)
                {
                    decimal usageCost = monthlyRecord.UsageCost;
                    monthlyRecord.UsageCost = usageCost;    // keep usage cost i.e. before min monthly fee
                    monthlyRecord.BillableCost = Math.Max(usageCost, minMonthlyFee);
                    monthlyRecord.IsMinimumMonthlyFeeApplied = usageCost.IsApproximatelyEquals(minMonthlyFee);

                    localData.Add(monthlyRecord);
                }
            }

            if (monthlyRecord == null)
            {
                monthlyRecord = CreateNewBillingMonthlyData(dailyRecordIn, minMonthlyFee, recordStartTime, recordEndTime);
                // The instance returned by db.Add is the one cached, so later records in the batch
                // update that object.
                monthlyRecord = db.Add(monthlyRecord);

                localData.Add(monthlyRecord);
            }
            else
            {
                // A monthly record already marked processed is not changed. The daily record is
                // flagged as an error, marked processed and left out.
                if (monthlyRecord.IsProcessed == true)
                {
                    dailyRecordIn.IsError = true;
                    dailyRecordIn.IsProcessed = true;
                    dailyRecordIn.ErrorText =
                        string.Format(
                            "Matching BillingMonthlyRecords record id: {0} has already been processed. Please fix the issue.",
                            monthlyRecord.Id);

                    return;
                }

                // The monthly end time only grows: the later of the daily record's end and the
                // stored end is kept.
                recordEndTime = recordEndTime.Max(monthlyRecord.EndTime);
                monthlyRecord.EndTime = recordEndTime;

                int daysInMonth = monthlyRecord.StartTime.GetDaysInMonth();

                // if day is beyond end of month, skip this record
                if (monthlyRecord.Count + 1 <= daysInMonth)
                {
                    // The compound assignment raises UsageCost by the daily billable cost and
                    // yields the new total. For example, 3.50 plus 1.25 gives 4.75, and with a
                    // minimum fee of 10 both Cost and BillableCost become 10.
                    decimal updatedUsageCost =
                        monthlyRecord.UsageCost += dailyRecordIn.BillableCost;

                    monthlyRecord.Units += dailyRecordIn.Units;
                    monthlyRecord.Cost = Math.Max(updatedUsageCost, minMonthlyFee);
                    monthlyRecord.BillableUnits += dailyRecordIn.BillableUnits;
                    monthlyRecord.BillableCost = Math.Max(updatedUsageCost, minMonthlyFee);
                    monthlyRecord.IsMinimumMonthlyFeeApplied = updatedUsageCost.IsApproximatelyEquals(minMonthlyFee);

                    ++monthlyRecord.Count;
                }
                else
                {
                    // A rejected record still reaches the IsProcessed assignment below, so it is
                    // not read again.
                    dailyRecordIn.ErrorText =
                        "Received more than " + daysInMonth +
                        " counts for daily records in a month, ignoring this record.";

                    dailyRecordIn.IsError = true;
                }
            }

            // Reached for new and accepted records too, so every daily record in the batch ends up
            // processed unless the early return above already did so.
            dailyRecordIn.IsProcessed = true;
        }

        /// <summary>
        /// Builds the first monthly record for a daily record, with Count 1 and the daily record's
        /// identifying fields, pricing link, hierarchy and markup. Cost uses the daily Cost, while
        /// UsageCost and BillableCost use the daily BillableCost, each raised to at least the
        /// minimum fee.
        /// </summary>
        private static BillingMonthlyData CreateNewBillingMonthlyData(
            IBillingDailyRecord dailyRecordIn, decimal minMonthlyFee, DateTime recordStartDate, DateTime recordEndDate)
        {
            decimal usageCost = dailyRecordIn.BillableCost;

            return
                new BillingMonthlyData(dailyRecordIn.SubscriptionId, dailyRecordIn.ProviderName,
                                       dailyRecordIn.ServiceType, dailyRecordIn.ResourceId, dailyRecordIn.MeteredResourceName)
                    {
                        Units = dailyRecordIn.Units,
                        Cost = Math.Max(dailyRecordIn.Cost, minMonthlyFee),
                        BillableUnits = dailyRecordIn.BillableUnits,
                        UsageCost = usageCost,
                        BillableCost = Math.Max(usageCost, minMonthlyFee),
                        IsMinimumMonthlyFeeApplied = usageCost.IsApproximatelyEquals(minMonthlyFee),
                        Count = 1,
                        Properties = dailyRecordIn.Properties,
                        StartTime = recordStartDate,
                        EndTime = recordEndDate,
                        MeteredResourcePricingDataId = dailyRecordIn.MeteredResourcePricingDataId,
                        PricingProfileHierarchy = dailyRecordIn.PricingProfileHierarchy,
                        MarkupPercent = dailyRecordIn.MarkupPercent
                    };
        }
    }
}
