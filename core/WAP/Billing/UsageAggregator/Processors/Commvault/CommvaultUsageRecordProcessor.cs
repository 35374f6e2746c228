/*
 * Signs in to the backup job service with the configured endpoint, user and password. It then asks
 * for jobs in pages of the batch size, starting from the numeric offset saved under
 * CommvaultUsageStateName. The jobs of each page that carry a summary become raw usage records
 * written through a fresh repository. After that the offset is advanced and saved, so the next run
 * asks for the following page. The loop stops on an empty page, when the offset reaches the
 * service's total job count, or when the scheduler is stopping.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.Commvault
{
    /// <summary>
    /// Reads the Commvault backup jobs page by page from the offset saved in its state, stores each
    /// job as a raw usage record (media size on disk) billed to the Commvault user, and saves the
    /// new offset after every page.
    /// </summary>
    internal sealed class CommvaultUsageRecordProcessor : AggregatorBase
    {
        public static readonly string LogSourceName = "CommvaultUsageProcessor";
        private readonly CommvaultUsageRecordProcessorSettings _settings;

        public CommvaultUsageRecordProcessor(CommvaultUsageRecordProcessorSettings settings, CoreSettings coreSettings,
            string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = settings;
        }

        /// <summary>
        /// The saved offset is kept under this name, so changing it restarts reading from the first
        /// job.
        /// </summary>
        public static string CommvaultUsageStateName => typeof(CommvaultUsageRecordProcessor).Name + "-CommvaultUsage";

        internal override async Task<bool> DoProcessing()
        {
            var helper = new CommvaultHelper(_settings.CommvaultEndpointUrl, _settings.CommvaultUser, _settings.CommvaultPassword);
            var offset = await stateManager.GetLastUsageIdAsync(CommvaultUsageStateName);
            // A batch size of zero or less falls back to pages of 100.
            var batchSize = _batchSize > 0 ? _batchSize : 100;
            var count = 0;
            while (!scheduler.IsStopping)
            {
                // The service takes both the offset and the limit as strings.
                var jobs = await helper.GetAllBackupJobsByLimitAndOffsetAsync(offset.ToString(), batchSize.ToString());
                if (jobs?.Jobs == null || jobs.Jobs.Count == 0)
                    break;

                using (var repo = RepoFactory.Create())
                {
                    // Jobs without a JobSummary are skipped but still advance the offset and the
                    // count. For example, a page of 100 jobs with 3 lacking a summary writes 97
                    // records, yet both values rise by 100.
                    repo.AddUsageRecords(jobs.Jobs.Where(j => j.JobSummary != null).Select(j => MapToUsageRecordData(j.JobSummary)).ToList());
                }
                offset += jobs.Jobs.Count;
                count += jobs.Jobs.Count;
                // The offset is saved only after the page was stored, so a failed write repeats
                // the page on the next run.
                stateManager.SetLastUsageId(CommvaultUsageStateName, offset, DateTime.UtcNow);
                // For example, with TotalJobs 250 and pages of 100, the offset goes 100, 200, 300,
                // and the loop ends after the third page without making an empty request.
                if (offset >= jobs.TotalJobs)
                    break;
            }

            Log.WriteInfo(LogSourceName, "CommvaultUsageProcessor: Run completed. {0} records written for Commvault user {1}", count, _settings.CommvaultUser);
            return false;
        }

        /// <summary>
        /// This is an instance method because every record is billed to the configured user. Unlike
        /// the other processors, the job id is used as the external record id.
        /// </summary>
        private UsageRecordData MapToUsageRecordData(JobSummary job)
        {
            return new UsageRecordData
            {
                SubscriptionId = _settings.CommvaultUser,
                ExternalRecordId = job.JobId.ToString(),
                ProviderName = "selbelix-Commvault",
                ServiceType = "CommvaultUsage",
                Properties = new Dictionary<string, string>
                {
                    { "JobId", job.JobId.ToString() },
                    { "Status", job.Status },
                    { "BackupLevelName", job.BackupLevelName },
                    { "SubClientName", job.SubClientName },
                    { "ClientId", job.SubClient?.ClientId.ToString() },
                    { "SubClientId", job.SubClient?.SubClientId.ToString() }
                },
                Resources = new Dictionary<string, string> { { "SizeOfMediaOnDisk", job.SizeOfMediaOnDisk.ToString() } },
                // Commvault gives times in seconds since 1970 (UTC).
                StartTime = DateTimeOffset.FromUnixTimeSeconds(job.JobStartTime).UtcDateTime,
                EndTime = DateTimeOffset.FromUnixTimeSeconds(job.LastUpdateTime).UtcDateTime,
                CreatedTime = DateTime.UtcNow,
                IsProcessed = false,
                UsageSourceString = UsageSourceEnum.CommvaultUsage.ToString()
            };
        }
    }
}
