/*
 * Json.NET shape for a Commvault backup job summary reply. It holds the totalRecordsWithoutPaging
 * count and a list of jobs, each wrapping the JobSummary type declared with the job listing
 * response.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class CommvaultBackupJobSummaryResponse
    {
        [JsonProperty("totalRecordsWithoutPaging")]
        public int TotalJobs { get; set; }

        [JsonProperty("jobs")]
        public IList<CommvaultJob> Jobs { get; set; }
    }
    
    public class CommvaultJob
    {
        [JsonProperty("jobSummary")]
        public JobSummary JobSummary { get; set; }
    }    
}
