/*
 * Takes one fetched batch through aggregation, persistence and state tracking. Process sends the
 * usage records to the billing usage processor, then passes the resulting hourly records and the
 * batch's raw usage ids to BillingHourlyRecordsPersistor and logs progress. On WAP deployments it
 * then hands the state manager the highest event id among WAP-sourced records, plus the latest
 * start time from two specific providers. Because a failed merge throws, the state update is
 * reached only after a successful save.
 */
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.UsageAggregator.RawUsage
{
    internal class UsageProcessingHandler
    {
        private const string LogSourceName = "UsageRecordProcessor";
        private readonly IAgentManager agentManager;
        private readonly IStateManager stateManager;
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;
        private readonly IBillingUsageProcessor usageProcessor;
        private readonly int catchupHoursForRawUsage;

        public UsageProcessingHandler(ISelbeLixBillingRepositoryFactory repoFactory, IBillingUsageProcessor usageProcessor, IStateManager stateManager
            , IAgentManager agentManager, int catchupHoursForRawUsage)
        {
            _repoFactory = repoFactory;
            this.usageProcessor = usageProcessor;
            this.stateManager = stateManager;
            this.agentManager = agentManager;
            this.catchupHoursForRawUsage = catchupHoursForRawUsage;
        }

        /// <summary>
        /// stopWatch is only read for the elapsed time in the status message; it is not started or
        /// stopped here.
        /// </summary>
        public async Task Process(UsageRecordsFetched usageRecordsFetched, string stateName, Stopwatch stopWatch, bool isWapDeployment)
        {
            var usageRecords = usageRecordsFetched.Records;
            var aggregationResult = await usageProcessor.ProcessUsageRecordsAsync(usageRecords);
            // Persistence is skipped when the batch yields no hourly records and carries no raw
            // ids, and then no status line is logged either.
            if (!aggregationResult.HourlyRecords.IsNullOrEmpty()
                || !usageRecordsFetched.RawUsageIds.IsNullOrEmpty())
            {
                BillingHourlyRecordsPersistor dataPersistor = new BillingHourlyRecordsPersistor(_repoFactory);
                await dataPersistor.MergeAndSave(aggregationResult.HourlyRecords, usageRecordsFetched.RawUsageIds);
                // Null when the batch holds only raw usage ids and no usage records.
                var lastProcessedHour = usageRecords.Select(s => (DateTime?)s.StartTime).DefaultIfEmpty().Max();
                var statusMessage = $"{LogSourceName}: Processed: {usageRecords.Count} records in {stopWatch.Elapsed}. Last Processed Hour: {lastProcessedHour}";
                agentManager.SafeLogInfo(LogSourceName, statusMessage);
            }

            if (isWapDeployment)
            {
                var wapUsageSource = UsageSourceEnum.System.ToString();
                // Only records from WAP's source (tagged System by UsageRecordProcessor), or with no
                // source set, move the stored position forward.
                var wapUsageRecords = usageRecords.Where(r => r.UsageSourceString == null || r.UsageSourceString == wapUsageSource).ToList();
                await UpdateLastIdInState(stateName, wapUsageRecords);
            }
        }

        private async Task UpdateLastIdInState(string stateName, List<UsageRecord> wapUsageRecords)
        {
            if (wapUsageRecords.Count == 0)
            {//Nothing to do here
                return;
            }
            // The stored position is the largest event id, whatever the record order; e.g. ids 7,
            // 12 and 9 store 12.
            var lastEventId = wapUsageRecords.Max(r => r.EventId);
            //This is a very big hack. Ideally hourly picker should only be able to read non-staging records.
            //But that require too much work for this release. 
            DateTime? maxRecordTimeManual = wapUsageRecords.Where(ur =>
            {
                // Provider names are lowered before comparing, so either provider matches in any
                // casing; the time passed on is the latest start time among the matching records,
                // or null when none match.
                var providerName = ur.ProviderName.ToLower();
                return providerName == "systemcenter" || providerName == "selbelix-vconnect";
            }).Select(ur => (DateTime?)ur.StartTime).DefaultIfEmpty().Max();

            await stateManager.SetLastUsageIdAsync(stateName, lastEventId, maxRecordTimeManual);
        }

        /// <summary>
        /// Steps back the given number of whole hours from the hour of time; if the helper gives
        /// 14:00 for 14:35, three catch-up hours yield 11:00 and zero yields 14:00.
        /// </summary>
        public static DateTime GetLastCatchupWindowHour(DateTime time, int catchupHoursForRawUsage)
        {
            var hoursToCatchupFrom = time.GetDateTimeAtThisHour() - TimeSpan.FromHours(catchupHoursForRawUsage);
            return hoursToCatchupFrom;
        }

    }

    /// <summary>
    /// Both collections start empty rather than null, so Process can read Count and filter the
    /// records without null checks.
    /// </summary>
    internal class UsageRecordsFetched
    {
        public UsageRecordList Records { get; set; }
        public List<long> RawUsageIds { get; set; }

        public UsageRecordsFetched()
        {
            Records = new UsageRecordList();
            RawUsageIds = new List<long>();
        }
    }
}
