/*
 * Rolls AzureStack daily quota rows up into monthly rows, one id window per run, and keeps its
 * progress as a last processed id in a state named after the class. DoProcessing takes the daily
 * aggregator's last processed time, moves it back by the catch-up days to form a cutoff, and
 * checks whether any daily row in the next id window starts before that cutoff. If one does,
 * AggregateAzureStackQuotaForMonth maps daily rows into monthly rows inside one transaction and
 * returns the highest id it wrote. If none does, FetchNextUnprocessedRecordId moves the id forward
 * to just before the next stored row, so empty id ranges are skipped.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.AzureStack
{
    /// <summary>
    /// Takes daily aggregate quota data and rolls it up into monthly aggregate data.
    /// </summary>
    internal sealed class AzureStackQuotaMonthlyAggregator : AggregatorBase
    {
        public static readonly string LogSourceName = "AzureStackQuotaMonthlyAggregator";
        private readonly AzureStackQuotaMonthlyAggregatorSettings _settings;
        private readonly CoreSettings _coreSettings;

        public static string StateName
        {
            get { return (typeof(AzureStackQuotaMonthlyAggregator)).Name; }
        }

        private int _dailyQuotaCatchupDays = 1; //defaults to 1

        public AzureStackQuotaMonthlyAggregator(AzureStackQuotaMonthlyAggregatorSettings settings, CoreSettings coreSettings,
            string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager,
            ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = settings;
            _coreSettings = coreSettings;
            _dailyQuotaCatchupDays = settings.DailyQuotaCatchupDays.TryParseInt(1);
        }

        internal override async Task<bool> DoProcessing()
        {
            if (!bool.Parse(_settings.Enabled))
            {
                Log.WriteInfo(LogSourceName, "AzureStackQuotaMonthlyAggregator: Disabled in settings file.");
                return await Task.FromResult(false);
            }

            Log.WriteInfo(LogSourceName, "AzureStackQuotaMonthlyAggregator: Started processing");

            var currentTimeUtc = DateTime.UtcNow;
            var dailyState = stateManager.GetState(AzureStackQuotaDailyAggregator.StateName);
            var dailyMax = dailyState.LastProcessedTime;

            var state = stateManager.GetState(StateName);
            // For example, if the daily state says the 10th at 00:00 and the catch-up setting is 1
            // day, the cutoff is the 9th at 00:00. Daily rows starting on or after that are left
            // for a later run.
            dailyMax -= TimeSpan.FromDays(_dailyQuotaCatchupDays);

            var lastProcessedId = state.LastUsageId;
            // The window covers ids greater than lastProcessedId and up to lastProcessedId plus
            // _batchSize.
            var maxIdToProcess = lastProcessedId + _batchSize;

            using (var repo = RepoFactory.Create())
            {
                Expression<Func<IAzureStackQuotaDailyRecord, bool>> filter =
                    record => record.Id > lastProcessedId && record.Id <= maxIdToProcess && record.StartTime < dailyMax;

                var azureStackQuotaRepository = new AzureStackQuotaRepository(repo);
                var quotaDailyRecords = azureStackQuotaRepository.GetAzureStackQuotaDailyRecords(filter,
                    records => records.OrderBy(r => r.StartTime), null);

                // The list is built only to count rows. AggregateAzureStackQuotaForMonth reads
                // again, through its own repository and ReadBatchSize.
                if (quotaDailyRecords.ToList().Count > 0)
                {
                    var quotaDailyRecordId = AggregateAzureStackQuotaForMonth(lastProcessedId, dailyMax);
                    // Saves the highest rolled-up id together with the run time.
                    stateManager.UpdateUsageState(StateName, quotaDailyRecordId, currentTimeUtc.GetDateTimeAtThisHour());
                    return await Task.FromResult(false);
                }

                // If we don't have any daily quota records, just bump the state to get it moving. It doesn't matter if
                // there isn't anything in between.
                state.LastProcessedTime = dailyMax.Date.GetDateTimeAtThisMonth();
                // A cutoff far in the past would fall below the earliest value SQL Server datetime
                // accepts, so it is raised to that minimum.
                if (state.LastProcessedTime < SqlDateTime.MinValue.Value)
                {
                    state.LastProcessedTime = SqlDateTime.MinValue.Value;
                }

                lastProcessedId = FetchNextUnprocessedRecordId(repo, lastProcessedId, maxIdToProcess, dailyMax);
                stateManager.UpdateUsageState(StateName, lastProcessedId, state.LastProcessedTime);
            }

            return await Task.FromResult(false);
        }

        /// <summary>
        /// Used when the id window held no eligible records: skips ahead to just before the next
        /// record past the last processed id, or keeps the old id if none exists.
        /// </summary>
        private long FetchNextUnprocessedRecordId(ISelbeLixBillingRepository repo, long lastProcessedId, long maxIdToProcess, DateTime dailyMax)
        {
            var nextRecords = new AzureStackQuotaRepository(repo).
                GetAzureStackQuotaDailyRecords(record => record.Id > lastProcessedId,
                    records => records.OrderBy(r => r.Id), 1).ToList();

            if (nextRecords.Count > 0)
            {
                // For example, if the last id is 100 and the next stored row is 250, the state
                // becomes 249 and the next window starts at 250.
                lastProcessedId = nextRecords.First().Id - 1;
            }
            return lastProcessedId;
        }

        private long AggregateAzureStackQuotaForMonth(long lastProcessedId, DateTime dailyMax)
        {
            using (var repo = RepoFactory.Create())
            {
                // Stays at lastProcessedId when no row is rolled up, which leaves the state where it
                // was.
                long maxId = lastProcessedId;
                var azureStackQuotaRepository = new AzureStackQuotaRepository(repo);
                // The read ends before the first record not older than the cutoff, so neither it nor
                // the state passes a record that is held back.
                var batchSize = _settings.ReadBatchSize.TryParseLong(0);
                // Finds the first row after the last id that falls on or after the cutoff.
                var heldBack = azureStackQuotaRepository.GetAzureStackQuotaDailyRecords(record => record.Id > lastProcessedId && record.StartTime >= dailyMax,
                    records => records.OrderBy(r => r.Id), 1).ToList();
                if (heldBack.Count > 0)
                {
                    // For example, with last id 100, a held-back row 130 and batch size 500, the
                    // batch becomes min(500, 29) = 29, the number of ids between 100 and 130.
                    batchSize = Math.Min(batchSize, heldBack.First().Id - 1 - lastProcessedId);
                }
                var dailyDatas = azureStackQuotaRepository.GetAzureStackDailyDataForMonthlyAggregator(lastProcessedId, batchSize);

                using (var tran = repo.BeginTransaction())
                {
                    foreach (var quotaDailyData in dailyDatas)
                    {
                        // The start moves to the month start while the end keeps the daily row's
                        // end, so each monthly row spans from the month start to that day.
                        var startTime = quotaDailyData.StartTime.GetDateTimeAtThisMonth();
                        var endTime = quotaDailyData.EndTime;

                        var monthlyData = new AzureStackQuotaMonthlyData();
                        // The mapper copies the daily fields first; the times set below then
                        // replace the copied ones.
                        DataMapper.Map(quotaDailyData, monthlyData);

                        monthlyData.StartTime = startTime;
                        monthlyData.EndTime = endTime;
                        monthlyData.CreatedTime = DateTime.UtcNow;

                        // maxId follows enumeration order, so it ends as the id of the last row
                        // handled.
                        maxId = quotaDailyData.Id;

                        azureStackQuotaRepository.AddOrUpdateAzureStackQuotaMonthlyData(monthlyData);
                    }

                    // All monthly rows of the batch are committed together. An exception before
                    // Commit leaves the transaction uncommitted and returns no id.
                    repo.SaveChanges();
                    tran.Commit();
                }

                return maxId;
            }
        }
    }
}
