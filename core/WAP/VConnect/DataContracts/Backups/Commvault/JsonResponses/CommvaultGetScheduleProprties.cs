/*
 * Json.NET shapes for Commvault schedule properties: a taskInfo that holds the associations and
 * the ScheduleTask itself. Each association names a subclient id and a backup set.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
  
    public class CommvaultGetSchedulePropertiesResponse
    {
        [JsonProperty("taskInfo")]
        public ScheduleTaskInfo TaskInfo { get; set; }
    }

    public class Association
    {
        [JsonProperty("subclientId")]
        public int SubclientId { get; set; }

        [JsonProperty("backupsetName")]
        public string BackupsetName { get; set; }
    }

    public class ScheduleTaskInfo
    {
        /// <summary>
        /// Associations is null, not empty, when the reply omits the array.
        /// </summary>
        [JsonProperty("associations")]
        public IList<Association> Associations { get; set; }

        [JsonProperty("task")]
        public ScheduleTask Task { get; set; }
    }
}
