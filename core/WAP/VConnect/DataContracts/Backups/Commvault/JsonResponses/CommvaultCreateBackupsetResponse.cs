/*
 * Json.NET shapes for the reply to creating a Commvault backup set: a list of Response items. Each
 * item has an error string, an error code and an Entity giving the application, backup set and
 * client ids.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class CommvaultCreateBackupsetResponse
    {
        [JsonProperty("response")]
        public IList<Response> Response { get; set; }
    }
    public class Entity
    {
        [JsonProperty("applicationId")]
        public int ApplicationId { get; set; }

        [JsonProperty("backupsetId")]
        public int BackupsetId { get; set; }

        [JsonProperty("clientId")]
        public int ClientId { get; set; }
    }

    public class Response
    {
        [JsonProperty("errorString")]
        public string ErrorString { get; set; }

        [JsonProperty("errorCode")]
        public int ErrorCode { get; set; }

        /// <summary>
        /// Entity stays null when the reply has no entity object.
        /// </summary>
        [JsonProperty("entity")]
        public Entity Entity { get; set; }
    }
}
