/*
 * Json.NET shapes for the reply to a Commvault backup job request: the task id, the job ids
 * started, a top-level error message and nested errors. Errors nests twice, with each Error
 * holding a list of log message and numeric code pairs.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class ErrorList
    {
        [JsonProperty("errLogMessage")]
        public string ErrLogMessage { get; set; }

        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }
    }

    public class Error
    {
        [JsonProperty("errorList")]
        public List<ErrorList> ErrorList { get; set; }
    }

    public class CommvaultBackupJobResponse
    {
        [JsonProperty("errors")]
        public List<Error> Errors { get; set; }

        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("taskId")]
        public int TaskId { get; set; }

        /// <summary>
        /// Job ids arrive as strings, not numbers.
        /// </summary>
        [JsonProperty("jobIds")]
        public List<string> JobIds { get; set; }
    }
}
