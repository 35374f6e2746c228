/*
 * Json.NET shapes for a Commvault backup job listing: the total count and a list of Job items,
 * each wrapping a JobSummary. JobSummary is shared with the backup job summary response. It
 * carries the job id, size on disk, status, start and update times, backup level, subclient name
 * and pending reason, plus a nested Subclient with client id, instance and backup set.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class CommvaultListBackupJobResponse
    {
        [JsonProperty("totalRecordsWithoutPaging")]
        public int TotalJobs { get; set; }

        [JsonProperty("jobs")]
        public IList<Job> Jobs { get; set; }
    }

    public class Subclient
    {
        [JsonProperty("subclientId")]
        public int SubClientId { get; set; }

        [JsonProperty("clientId")]
        public int ClientId { get; set; }

        [JsonProperty("instanceName")]
        public string InstanceName { get; set; }

        [JsonProperty("backupsetName")]
        public string BackupsetName { get; set; }

    }

    public class JobSummary
    {
        [JsonProperty("jobId")]
        public int JobId { get; set; }

        [JsonProperty("sizeOfMediaOnDisk")]
        public long SizeOfMediaOnDisk { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// JobStartTime is an int while LastUpdateTime is a long. A jobStartTime value beyond Int32
        /// range makes Json.NET throw instead of truncating.
        /// </summary>
        [JsonProperty("jobStartTime")]
        public int JobStartTime { get; set; }

        [JsonProperty("lastUpdateTime")]
        public long LastUpdateTime { get; set; }

        [JsonProperty("backupLevelName")]
        public string BackupLevelName { get; set; }

        /// <summary>
        /// SubClientName comes from the flat subclientName key, while SubClient below is the
        /// separate nested object.
        /// </summary>
        [JsonProperty("subclientName")]
        public string SubClientName { get; set; }

        [JsonProperty("pendingReason")]
        public string PendingReason { get; set; }

        [JsonProperty("subclient")]
        public Subclient SubClient { get; set; }
    }

    public class Job
    {
        [JsonProperty("jobSummary")]
        public JobSummary JobSummary { get; set; }
    }
}
