using SelbeLix.WAP.VConnect.Public.Contracts;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    /// <summary>
    /// Reply of the Commvault /Schedules call: one task detail per schedule.
    /// </summary>
    public class CommvaultGetSchedulesResponse
    {
        [JsonProperty("taskDetail")]
        public IList<TaskDetail> TaskDetail { get; set; }
    }

    public class TaskDetail
    {
        [JsonProperty("associations")]
        public IList<Association> Associations { get; set; }

        [JsonProperty("task")]
        public ScheduleTask Task { get; set; }
    }
}
