/*
 * Json.NET shape for the reply to starting a Commvault restore: the task id and the job ids as
 * strings.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;


namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class CommvaultRestoreResponse
    {
        [JsonProperty("taskId")]
        public int TaskId { get; set; }

        [JsonProperty("jobIds")]
        public List<string> JobIds { get; set; }
    }
}
