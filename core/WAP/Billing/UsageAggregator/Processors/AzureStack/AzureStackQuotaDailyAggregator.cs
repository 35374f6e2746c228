/*
 * Rolls Azure Stack hourly quota records up into daily rows, moving forward by record id one batch
 * at a time. DoProcessing reads this aggregator's stored last usage id and checks whether any
 * hourly records fall in the next batch window. If some do, it aggregates them into per-day rows;
 * if none do, it skips ahead to just before the next existing record. Its position is kept in the
 * state manager under StateName. The quota collector's last processed time seeds the time recorded
 * when nothing is aggregated.
 */
using System;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.AzureStack
{
    internal sealed class AzureStackQuotaDailyAggregator : AggregatorBase
    {
        public static readonly string LogSourceName = "AzureStackQuotaDailyAggregator";

        private readonly AzureStackQuotaDailyAggregatorSettings _settings;
        private readonly CoreSettings _coreSettings;

        /// <summary>
        /// Key under which this aggregator's last usage id and time are stored in the state
        /// manager; it is simply the class name.
        /// </summary>
        public static string StateName => typeof(AzureStackQuotaDailyAggregator).Name;

        public AzureStackQuotaDailyAggregator(AzureStackQuotaDailyAggregatorSettings settings, CoreSettings coreSettings, string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = settings;
            _coreSettings = coreSettings;
        }

        internal override async Task<bool> DoProcessing()
        {
            // bool.Parse throws for any setting other than a true or false string, so a missing or
            // misspelled Enabled value fails here instead of counting as disabled.
            if (!bool.Parse(_settings.Enabled))
            {
                Log.WriteInfo(LogSourceName, "{0}: Disabled in settings file.", nameof(AzureStackQuotaDailyAggregator));
                return await Task.FromResult(false);
            }

            Log.WriteInfo(LogSourceName, $"{nameof(AzureStackQuotaDailyAggregator)}: Started processing");

            var dateTimeAtThisHour = DateTime.UtcNow;
            // 1. Pick the last hour that the quota collector finished processing, picked from state manager
            var aggregatedMax = stateManager.GetState(AzureStackQuotaCollector.StateName).LastProcessedTime;
            // One hour before the collector's last processed time, passed through Max with
            // SqlDateTime.MinValue, the earliest value a SQL datetime column holds; it is stored
            // only on the skip path.
            var hrAggregatedMax = aggregatedMax - TimeSpan.FromHours(1);
            var lastHrProcessed = hrAggregatedMax.Max(SqlDateTime.MinValue.Value);

            var myState = stateManager.GetState(StateName);
            var lastProcessedId = myState.LastUsageId;
            // The window is the ids after the last one handled, up to one read batch further; e.g.
            // LastUsageId 500 and ReadBatchSize 100 give ids 501 to 600.
            var maxIdToProcess = lastProcessedId + _settings.ReadBatchSize.TryParseInt(0);
            using (var repo = this.RepoFactory.Create())
            {
                // Check if hourly records exist from last processed id to max id considering batch size
                var hourlyRecords = new AzureStackQuotaRepository(repo).GetAzureStackQuotaHourlyRecords(record => record.Id > lastProcessedId && record.Id <= maxIdToProcess, records => records.OrderBy(r => r.StartTime));
                if (hourlyRecords.ToList().Count > 0)
                {
                    // The aggregation reads its own batch starting after lastProcessedId and
                    // returns the id of the last hourly row it wrote, which becomes the new last
                    // usage id.
                    var maxId = AggregateAzureStackQuotaForTheDay(lastProcessedId);
                    stateManager.UpdateUsageState(StateName, maxId, dateTimeAtThisHour.GetDateTimeAtThisHour());
                }
                else
                {
                    // if not find next id from which hourly records exist i.e. next unprocessed Id
                    var nextRecordId = FetchNextUnprocessedRecordId(repo, lastProcessedId, maxIdToProcess);
                    // On this path the stored id jumps past the gap, and the stored time is the
                    // date of the chosen hour, not the current hour.
                    UpdateLastProcessedHourlyMaxTime(repo, ref lastHrProcessed, lastProcessedId, nextRecordId);
                    stateManager.UpdateUsageState(StateName, nextRecordId, lastHrProcessed.Date);
                }
            }

            // Both the disabled path and the normal path return false.
            return await Task.FromResult(false);
        }

        private void UpdateLastProcessedHourlyMaxTime(ISelbeLixBillingRepository repo, ref DateTime hourlyMax, long lastProcessedId, long nextRecordId)
        {
            // With lastProcessedId 0 there is no earlier record to read, so the record at
            // nextRecordId is looked up instead.
            var lastId = lastProcessedId == 0 ? nextRecordId : lastProcessedId;
            var lastProcessedHrQuotaRecords = new AzureStackQuotaRepository(repo).GetAzureStackQuotaHourlyRecords(record => record.Id == lastId, null, 1).ToList();
            // The time is replaced only when the position really moved forward; otherwise the
            // collector-based hour is kept.
            if (lastProcessedHrQuotaRecords.Count != 0 && lastProcessedId < nextRecordId)
                hourlyMax = lastProcessedHrQuotaRecords.First().StartTime;
        }

        private long FetchNextUnprocessedRecordId(ISelbeLixBillingRepository repo, long lastProcessedId, long maxIdToProcess)
        {
            var nextRecordId = lastProcessedId;
            var hrQuotaRecords = new AzureStackQuotaRepository(repo).GetAzureStackQuotaHourlyRecords(record => record.Id > maxIdToProcess, null, 1).ToList();
            if (hrQuotaRecords.Count != 0)
                nextRecordId = hrQuotaRecords.First().Id - 1;
            return nextRecordId;
        }

        private long AggregateAzureStackQuotaForTheDay(long lastProcessedId)
        {
            // Opens a repository of its own, separate from the one DoProcessing holds open.
            using (var repo = this.RepoFactory.Create())
            {
                long id = 0;
                var repository = new AzureStackQuotaRepository(repo);
                var dailyEntryLocations = repository.GetAzureStackHourlyDataForDailyAggregator(lastProcessedId, _settings.ReadBatchSize.TryParseLong(0));
                using (var transaction = repo.BeginTransaction())
                {
                    foreach (AzureStackQuotaHourlyData location in dailyEntryLocations)
                    {
                        // Each hourly row becomes a row spanning its whole day, from midnight to
                        // the end of that day.
                        var startTime = location.StartTime.Date;
                        var endTime = startTime.GetDateTimeAtEndOfDay();

                        var azureStackQuotaDailyData = new AzureStackQuotaDailyData();
                        DataMapper.Map(location, azureStackQuotaDailyData);
                        azureStackQuotaDailyData.StartTime = startTime;
                        azureStackQuotaDailyData.EndTime = endTime;
                        azureStackQuotaDailyData.CreatedTime = DateTime.UtcNow;

                        // The id of the last row enumerated is kept, so the returned value follows
                        // the order the repository yields rows in.
                        id = location.Id;

                        repository.AddOrUpdateAzureStackQuotaDailyData(azureStackQuotaDailyData);
                    }
                    // All daily rows of the batch are saved and committed together in one
                    // transaction.
                    repo.SaveChanges();
                    transaction.Commit();
                }

                return id;
            }
        }
    }
}
