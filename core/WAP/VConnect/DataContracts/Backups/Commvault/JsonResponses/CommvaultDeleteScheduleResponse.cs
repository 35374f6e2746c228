/*
 * Json.NET shape for the reply to deleting a Commvault schedule: an error message and a numeric
 * error code.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class CommvaultDeleteScheduleResponse
    {
        [JsonProperty("errorMessage")]
        public string ErrorMessage { get; set; }

        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }
    }
}
