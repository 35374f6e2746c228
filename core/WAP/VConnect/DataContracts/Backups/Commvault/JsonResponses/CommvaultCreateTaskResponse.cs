/*
 * Json.NET shape for the reply to creating a Commvault task: the task id, the job ids, an error
 * message and an error code.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;


namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class CommvaultCreateTaskResponse
    {
        [JsonProperty("taskId")]
        public int TaskId { get; set; }
        
        [JsonProperty("JobIds")]
        public List<string> JobIds { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        /// <summary>
        /// ErrorCode is read as a string here, while the sibling responses read errorCode as int.
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; set; }
    }
}
