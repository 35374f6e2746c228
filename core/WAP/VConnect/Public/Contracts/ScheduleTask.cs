namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// The task of a backup schedule, as a Commvault schedule-properties reply carries it
    /// (CommvaultGetSchedulePropertiesResponse, CommvaultGetSchedulesResponse); CommvaultBackupSchedulesService reads its id.
    /// </summary>
    public class ScheduleTask
    {
        public int TaskId { get; set; }
    }
}
