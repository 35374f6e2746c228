namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// The task of a backup schedule, as a Commvault schedule-properties reply carries it
    /// (CommvaultGetSchedulePropertiesResponse); no member is read.
    /// </summary>
    public class ScheduleTask
    {
    }
}
