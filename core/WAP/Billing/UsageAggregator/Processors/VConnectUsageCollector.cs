/*
 * Pulls usage records from the VConnect API in batches and stores them as billing usage records.
 * DoProcessing fetches one batch starting from the last usage id kept in state, saves it with the
 * source set to VConnect, and then moves the stored id to the highest EventId in the batch. The id
 * moves only after a successful save, so a failed save leaves the offset in place and the same
 * batch is requested again on a later run. When nothing is returned, including after a fetch
 * error, only the last seen time is refreshed.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Billing.Contracts;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using SelbeLix.WAP.Common;
using SelbeLix.Billing.WAP.Services;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    /// <summary>
    /// Collects the usage records from the VConnect service.
    /// Batch processor
    /// Fetch usage records using RecordId as offset and gets a  batch of records.
    /// Update storage with the last usage record timestamp and RecordId.
    /// </summary>
    internal sealed class VConnectUsageCollector : AggregatorBase
    {
        private const string LogSourceName = nameof(VConnectUsageCollector);

        private readonly VConnectUsageCollectorSettings _settings;

        /// <summary>
        /// This is the key for this collector's entry in the processor state, which holds the last
        /// usage id and the last seen time.
        /// </summary>
        private static string StateName => $"{nameof(VConnectUsageCollector)}";

        public VConnectUsageCollector(VConnectUsageCollectorSettings settings,
            string instanceIdentifier,
            IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = settings;
        }

        internal override async Task<bool> DoProcessing()
        {
            var usageRecords = await FetchVConnectUsageRecords();

            if (usageRecords.Count == 0)
            {
                UpdateLastSeenTime();
                return false;
            }

            try
            {
                await ProcessVConnectUsageRecords(usageRecords);
                
                // Update the last usage record info
                UpdateLastUsageId(usageRecords);
            }
            catch (Exception e)
            {
                var fatalException = SelbeLix.WAP.Billing.Common.ExceptionExtensions.IsFatal(e);
                var abortMessage = string.Empty;
                if (fatalException)
                    abortMessage = "Fatal Exception. Aborting.";

                var message = string.Format("Error Processing usage records. {0}\nException:\n{1}", abortMessage, e);

                Log.WriteError(LogSourceName, message);

                // Non-fatal errors are logged and swallowed, which leaves the last usage id
                // unchanged. Fatal errors are rethrown.
                if (fatalException) throw;
            }
            return false;
        }

        private async Task<bool> ProcessVConnectUsageRecords(UsageRecordList usageRecords)
        {
            using (var db = RepoFactory.Create())
            {
                var extensionSource = UsageSourceEnum.VConnect.ToString();
                // Every record is tagged with the VConnect source before conversion, so the stored
                // rows carry that source.
                usageRecords.ForEach(r => r.UsageSourceString = extensionSource);

                var updatedExtUsageRecords = usageRecords.Select(r => new UsageRecordData(r)).ToList();

                db.Add(updatedExtUsageRecords);

                // All converted records are saved in one call on one context.
                db.SaveChanges();

                return await Task.FromResult(false);
            }
        }

        private async Task<UsageRecordList> FetchVConnectUsageRecords()
        {
            try
            {
                using(var db = RepoFactory.Create())
                {
                    // read the settings from DB  
                    var vconnectSettings = db.GetAppSettings("VConnectAPI").ToList();
                    var vConnectApiEndpoint = vconnectSettings.FirstOrDefault(i => i.Key == "VConnectApiEndpoint")?.Value;
                    var vConnectApiUserName = vconnectSettings.FirstOrDefault(i => i.Key == "VConnectApiUsername")?.Value;
                    var vConnectApiPassword = vconnectSettings.FirstOrDefault(i => i.Key == "VConnectApiPassword")?.Value;

                    // A missing endpoint or credential yields an empty batch, which DoProcessing
                    // treats as no new usage.
                    if (vConnectApiEndpoint.IsNullOrEmpty() || vConnectApiUserName.IsNullOrEmpty() || vConnectApiPassword.IsNullOrEmpty())
                    {
                        agentManager.SafeLogError(LogSourceName, "VConnect API settings are not found.");
                        return new UsageRecordList();
                    }

                    var lastUsageId = await stateManager.GetLastUsageIdAsync(StateName);

                    // If the batch size fails to parse, readBatchSize is left at 0, and that value
                    // is passed to the service as it is.
                    int.TryParse(_settings.ReadBatchSize, out int readBatchSize);

                    Uri vConnectApiBaseUri;
                    Uri.TryCreate(vConnectApiEndpoint, UriKind.Absolute, out vConnectApiBaseUri);

                    Uri vConnectApiuri;
                    // The relative path starts with a slash, so it replaces any path in the
                    // endpoint. The request goes to /usage at the endpoint's scheme, host and
                    // port.
                    Uri.TryCreate(vConnectApiBaseUri, "/usage", out vConnectApiuri);

                    // The stored last usage id is passed as the offset together with the batch
                    // size.
                    var usageRecords = await new UsageRecordSourceService(vConnectApiuri, vConnectApiUserName, vConnectApiPassword).GetVConnectUsageRecordsAsync(lastUsageId, readBatchSize, false);

                    if (BillingBuildConfigurationHelper.IsDebug())
                    {
                        Log.WriteDebug(LogSourceName, $"VConnectUsageCollector: Fetched {usageRecords.Count} VConnect usage records.");
                    }

                    return usageRecords;
                }
            }
            catch (Exception e)
            {
                var message = $"Error fetching usage records from VConnect service. Exception: {e}";
                agentManager.SafeLogError(LogSourceName, message);
            }

            return new UsageRecordList();
        }

        private void UpdateLastUsageId(UsageRecordList usageRecords)
        {
            if (usageRecords.Count == 0) return;
            
            // Uses the largest EventId rather than the last record, so the order of the batch does
            // not matter. Example: ids 101, 105 and 103 store 105.
            var lastUsageId = usageRecords.Max(r => r.EventId);
            stateManager.SetLastUsageIdAsync(StateName, lastUsageId, DateTime.Now);

            if (BillingBuildConfigurationHelper.IsDebug())
            {
                Log.WriteDebug(LogSourceName, $"VConnectUsageCollector: Processed {usageRecords.Count} VConnect usage records. Last usage Id: {lastUsageId}.");
            }
        }

        private void UpdateLastSeenTime()
        {
            var state = stateManager.GetState(StateName);
            // Writes back the stored last usage id unchanged, so only the last seen time moves.
            stateManager.SetLastUsageIdAsync(StateName, state.LastUsageId, DateTime.Now);
        }
    }
}
