namespace SelbeLix.WAP.VConnect.Api.Backups.Objects
{
    /// <summary>
    /// Per-VM counts of backup schedules, sessions and restore points.
    /// </summary>
    public class VMBackupUsageDetails
    {
        public string VMName { get; set; }

        /// <summary>
        /// Vm UniqueId
        /// </summary>
        public string VMId { get; set; }


        /// <summary>
        /// Number of Daily Backup Schedules in the subscriiption
        /// </summary>
        public int DailyBackupSchedulesCount { get; set; }

        /// <summary>
        /// Number of weekly backup schedules in the subscriiption
        /// </summary>
        public int WeeklyBackupSchedulesCount { get; set; }

        /// <summary>
        /// Number of Monthly Backup Schedule in the subscriiption
        /// </summary>
        public int MonthlyBackupSchedulesCount { get; set; }

        /// <summary>
        /// Number of Backup sessions
        /// </summary>
        public int BackupSessionsCount { get; set; }

        /// <summary>
        /// Number of Restore Points
        /// </summary>
        public int RestorePointsCount { get; set; }

        /// <summary>
        /// Returns true if VmBackup usage exists
        /// </summary>
        /// <returns></returns>
        public bool HasUsage()
        {
            // Any single positive count means usage. Zero or negative counts in every field give
            // false.
            if (DailyBackupSchedulesCount > 0)
            {
                return true;
            }

            if (WeeklyBackupSchedulesCount > 0)
            {
                return true;
            }

            if (MonthlyBackupSchedulesCount > 0)
            {
                return true;
            }

            if (BackupSessionsCount > 0)
            {
                return true;
            }

            if (RestorePointsCount > 0)
            {
                return true;
            }

            return false;
        }
    }
}
