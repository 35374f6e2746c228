/*
 * Folds a batch of generated hourly billing records into the stored hourly rows and marks the raw
 * usage rows as processed, all inside one transaction. MergeAndSave opens a repository and a
 * transaction and hands the records to ProcessRecords. ProcessRecords groups them by start hour
 * and preloads the stored rows for that hour. ProcessRecord then either adds each incoming record
 * onto a matching row or inserts it as new. Changes are flushed every 100 records and once more at
 * the end, then one SQL statement marks the raw ids, and the transaction commits. Any exception,
 * including the max cost check, rolls the batch back and is rethrown.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.UsageAggregator.RawUsage
{
    internal class BillingHourlyRecordsPersistor
    {
        public static readonly string LogSourceName = "BillingHourlyRecordsPersistor";
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;
        /// <summary>
        /// Composite format: {0} takes the processed timestamp and {1} the comma-separated raw
        /// usage ids, so one statement marks the whole batch.
        /// </summary>
        public static readonly string RawUsageUpdateQuery = @"UPDATE [dbo].[RawUsageRecords] Set [IsProcessed]=1,
            [ProcessedTime]='{0}'
            WHERE Id in ({1})";

        /// <summary>
        /// Named timers shared by every step of a merge; they are reset at the start of each
        /// MergeAndSave and reported only when the log level is verbose or lower.
        /// </summary>
        Stopwatches watches = new Stopwatches();

        public BillingHourlyRecordsPersistor(ISelbeLixBillingRepositoryFactory repoFactory)
        {
            _repoFactory = repoFactory;
        }

        /// <summary>
        /// Either list may be empty, but hourlyData must not be null because its Count is logged
        /// first. The work runs synchronously and the returned task is already complete with true;
        /// failures surface as a thrown exception, never as false.
        /// </summary>
        public Task<bool> MergeAndSave(List<IBillingHourlyRecord> hourlyData, List<long> rawUsageIds)
        {
            Log.WriteDebug(LogSourceName, "BillingHourlyRecordsPersistor: Requested to merge and save {0} Hourly records", hourlyData.Count);
            watches.ResetAll();
            watches.Start("Total");
            using (var db = _repoFactory.Create())
            using (var tran = db.BeginTransaction())
            {
                try
                {
                    if (!hourlyData.IsNullOrEmpty())
                    {
                        ProcessRecords(hourlyData, db);
                    }

                    if (!rawUsageIds.IsNullOrEmpty())
                    {
                        var idString = String.Join(", ", rawUsageIds);
                        // The timestamp is formatted with the invariant culture so its text does
                        // not vary with the machine's culture settings.
                        string query = string.Format(RawUsageUpdateQuery, DateTime.UtcNow.ToString(
                                CultureInfo.InvariantCulture), idString);
                        db.ExecuteSqlCommand(query);
                    }
                    tran.Commit();
                }
                catch (Exception ex)
                {
                    Log.WriteError(LogSourceName, "BillingHourlyRecordsPersistor - Exception while persisting.\nException:\n" + ex.ToString());
                    // Rolling back discards both the saved hourly changes and the raw id update,
                    // so the raw rows stay unprocessed.
                    tran.Rollback();
                    throw;
                }
            }
            watches.Stop("Total");

            if (Log.LogLevel <= LogLevel.Verbose)
            {
                var log = watches.GetLog();
                Log.WriteDebug(LogSourceName, LogSourceName + " statistics: Processed {0} records\n{1}", hourlyData.Count, string.Join("\n", log));
            }

            return Task.FromResult<bool>(true);
        }

        private void ProcessRecords(List<IBillingHourlyRecord> hourlyData, ISelbeLixBillingRepository db)
        {
            var unSavedCount = 0; //Counting the number so I can save the context in every 100 records.
            //Group it by date, so I can minimise DB lookups

            foreach (var billingHourlyRecordsForAStartTime in hourlyData.GroupBy(h => h.StartTime))
            {
                // Up to this many stored rows per start hour are cached in memory; rows beyond the
                // cap can only be found through the per-record DB lookup in ProcessRecord.
                const int maxTakeFromDB = 2000;
                watches.Start("GetHourlyDataFromDBForStartTime");
                int totalDbCount;
                var localData = GetHourlyDataFromDBForStartTime(billingHourlyRecordsForAStartTime.Key, db, maxTakeFromDB, out totalDbCount);
                watches.Stop("GetHourlyDataFromDBForStartTime");
                // True only when the hour holds more stored rows than were loaded, e.g. 2500
                // stored against 2000 loaded; then a local miss may still exist in the database
                // and is queried before inserting.
                var isDBLookUpRequired = totalDbCount > localData.Count;


                // Within each start hour, records are merged in UsageEventId order.
                foreach (var @record in billingHourlyRecordsForAStartTime.OrderBy(r=>r.UsageEventId))
                {
                    ProcessRecord(@record, localData, db, isDBLookUpRequired, ref unSavedCount);
                }
            }

            // Flushes the remainder that did not reach a multiple of 100, e.g. the last 37 of 237
            // records.
            if (unSavedCount > 0)
            {//Some records we need to save
                watches.Start("db.SaveChanges()");
                db.SaveChanges();
                watches.Stop("db.SaveChanges()");
            }
        }

        private void ProcessRecord(IBillingHourlyRecord record, List<IBillingHourlyRecord> localData, ISelbeLixBillingRepository db
            , bool isDBLookUpRequired, ref int unSavedCount)
        {
            watches.Start("GetLocalData");
            // Searches the preloaded rows and the rows already added in this batch, using
            // BillingRecordBase's matching rule for this start time.
            var existing = localData.FirstOrDefault(BillingRecordBase.AreBasicallyEqual<IBillingHourlyRecord>(record, record.StartTime));
            watches.Stop("GetLocalData");

            if (isDBLookUpRequired && existing == null)
            {
                Log.WriteDebug(LogSourceName, "BillingHourlyRecordsPersistor: Doing an extra DB lookup for Hourly record");
                watches.Start("GetBillingHourlyDataFromDB");
                existing = db.GetBillingHourlyRecords(BillingRecordBase.AreBasicallyEqualExpression<IBillingHourlyRecord>(record, record.StartTime)).FirstOrDefault();
                watches.Stop("GetBillingHourlyDataFromDB");

                if (existing != null)
                {
                    // Caching the row found in the database lets later records in the same batch
                    // match it without another query.
                    localData.Add(existing);
                }
            }

            if (existing != null)
            {
                // Count, Units and AggregatedUnits accumulate, e.g. stored Units 3 plus incoming 2
                // gives 5, while the ready flag simply takes the incoming record's value.
                existing.Count += record.Count;
                existing.Units += record.Units;
                existing.AggregatedUnits += record.AggregatedUnits;
                existing.IsReadyForProcessing = record.IsReadyForProcessing;

                var pricingData = AggregatorAgentContext.GetPriceCache(db.DbSetting).MeteredResourcePricingData[record.MeteredResourcePricingDataId];
                // Cost is recalculated on the merged Units total rather than summed, using the
                // incoming record's pricing data, hierarchy and markup; the stored markup is then
                // replaced with the base markup for that hierarchy.
                existing.Cost = MeteredResourcePriceCache.CalculateCost(pricingData, existing.Units, record.PricingProfileHierarchy, record.MarkupPercent);
                existing.MarkupPercent = BaseMarkupPercent.GetBaseMarkup(record.PricingProfileHierarchy, _repoFactory);
                // A cost above the allowed hourly price throws, which aborts and rolls back the
                // whole MergeAndSave.
                CheckMaxCost(db, existing);
            }
            else
            {
                watches.Start("db.BillingHourlyRecords.Add");
                existing = db.Add(new BillingHourlyData(record));
                watches.Stop("db.BillingHourlyRecords.Add");
                CheckMaxCost(db, existing);

                // Adding the new row locally makes later records with the same key merge into it
                // instead of creating a duplicate insert.
                localData.Add(existing); //If some other records also needs to be added we don't need a extra DB lookup.
            }

            //Save after every 100 unsaved records
            if (++unSavedCount % 100 == 0)
            {
                watches.Start("db.SaveChanges()");
                db.SaveChanges();
                watches.Stop("db.SaveChanges()");
                // Resetting keeps the counter between 1 and 100 and tells ProcessRecords whether
                // anything is left to save.
                unSavedCount = 0;
            }
        }

        private List<IBillingHourlyRecord> GetHourlyDataFromDBForStartTime(DateTime startTime, ISelbeLixBillingRepository db, int take, out int count)
        {
            // count covers every stored row for the hour, while the list holds at most take of
            // them; the caller compares the two to decide whether local misses need a DB lookup.
            var records = db.GetBillingHourlyRecords(d => d.StartTime == startTime);

            count = records.Count();
            var list = records.Take(take).ToList();

            Log.WriteDebug(LogSourceName, "BillingHourlyRecordsPersistor: GetHourlyDataFromDB - For StartTime: {0}\nTotal: {1} Took: {2}", startTime.ToString("G"), count, list.Count);
            return list;
        }

        /// <summary>
        /// Compares the row's total cost with the repository's max hourly unit price setting; an
        /// equal cost passes, while a higher one throws DataProcessingException with the row's
        /// pricing id, resource name and service in the message.
        /// </summary>
        private static void CheckMaxCost(ISelbeLixBillingRepository db, IBillingHourlyRecord existing)
        {
            if (existing.Cost > db.GetMaxHourlyUnitPriceAllowedSetting())
            {
                throw new DataProcessingException(false, "Calculated Cost: {0} is greater than max allowed per hour unit price: {1}. For Metered Resource Pricing Id: {2}, Metered Resource Name: {3}, Service: {4}",
                    existing.Cost, db.GetMaxHourlyUnitPriceAllowedSetting(), existing.MeteredResourcePricingDataId, existing.MeteredResourceName, existing.ServiceType);
            }
        }
    }
}
