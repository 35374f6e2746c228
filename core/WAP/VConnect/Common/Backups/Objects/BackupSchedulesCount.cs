namespace SelbeLix.WAP.VConnect.Common.Backups.Objects
{
    /// <summary>
    /// Count of the backup schedules
    /// </summary>
    public class BackupSchedulesCount
    {
        /// <summary>
        /// Gets or sets the total count.
        /// </summary>
        public int TotalCount { get; set; }
    }
}
