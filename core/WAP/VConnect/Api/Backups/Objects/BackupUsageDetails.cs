namespace SelbeLix.WAP.VConnect.Api.Backups.Objects
{
    /// <summary>
    /// UsageDetails
    /// </summary>
    public class BackupUsageDetails
    {
        /// <summary>
        /// Backup Name
        /// </summary>
        public string BackupName { get; set; }

        /// <summary>
        /// Backup Id
        /// </summary>
        public string BackupId { get; set; }

        /// <summary>
        /// Schedule Frequency
        /// </summary>
        public string ScheduleFrequency { get; set; }

        /// <summary>
        /// Retention
        /// </summary>
        public int Retention { get; set; }

        /// <summary>
        /// Total Size
        /// </summary>
        public long TotalSize { get; set; }

        /// <summary>
        /// Data size
        /// </summary>
        public long DataSize { get; set; }
    }
}
