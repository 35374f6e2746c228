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

        [JsonProperty("subTasks")]
        public IList<Subtask> SubTasks { get; set; }
    }

    /// <summary>
    /// A schedule's sub-task: when it runs and what it keeps (its XML counterpart is XmlRequests.SubTasks).
    /// </summary>
    public class Subtask
    {
        [JsonProperty("pattern")]
        public SchedulePattern Pattern { get; set; }

        [JsonProperty("options")]
        public SubtaskOptions Options { get; set; }
    }

    public class SchedulePattern
    {
        /// <summary>
        /// Unix time.
        /// </summary>
        [JsonProperty("active_start_time")]
        public int Active_start_time { get; set; }

        [JsonProperty("freq_type")]
        public int Freq_type { get; set; }

        [JsonProperty("freq_interval")]
        public int Freq_interval { get; set; }

        [JsonProperty("freq_relative_interval")]
        public int Freq_relative_interval { get; set; }
    }

    public class SubtaskOptions
    {
        [JsonProperty("backupOpts")]
        public SubtaskBackupOpts BackupOpts { get; set; }
    }

    public class SubtaskBackupOpts
    {
        [JsonProperty("mediaOpt")]
        public SubtaskMediaOpt MediaOpt { get; set; }
    }

    public class SubtaskMediaOpt
    {
        /// <summary>
        /// The retention in days, read as the schedule's retention points.
        /// </summary>
        [JsonProperty("numberofDays")]
        public int NumberofDays { get; set; }
    }
}
