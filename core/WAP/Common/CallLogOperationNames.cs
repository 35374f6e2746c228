/*
 * Names of the operations that call-log entries are recorded under, one string constant per VM,
 * snapshot, backup schedule, restore point and network operation. Each value is the constant's own
 * name written out, so a name can be checked against these constants by plain string equality,
 * which is case-sensitive by default.
 */
namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Constants for Call log operation names.
    /// Constants should exactly map the method name
    /// </summary>
    public class CallLogOperationNames
    {
        public const string CreateVM = "CreateVM";
        public const string ReconfigureVM = "ReconfigureVM";

        public const string ChangeVMResouceGroup = "ChangeVMResouceGroup";

        public const string DeleteVM = "DeleteVM";
        /// <summary>
        /// DeleteVM is a substring of ForceDeleteVM, so only an exact comparison tells them apart;
        /// a Contains check on "DeleteVM" matches both.
        /// </summary>
        public const string ForceDeleteVM = "ForceDeleteVM";
        public const string DownloadRDP = "DownloadRDP";

        public const string CreateVMSnapshot = "CreateVMSnapshot";
        public const string RevertVMToSnapshot = "RevertVMToSnapshot";
        public const string RemoveSnapshot = "RemoveSnapshot";
        public const string RemoveAllSnapshots = "RemoveAllSnapshots";

        /// <summary>
        /// All six schedule operations end in "BackupSchedule", so one suffix test picks out the
        /// whole group.
        /// </summary>
        public const string CreateBackupSchedule = "CreateBackupSchedule";
        public const string UpdateBackupSchedule = "UpdateBackupSchedule";
        public const string RunBackupSchedule = "RunBackupSchedule";
        public const string DeleteBackupSchedule = "DeleteBackupSchedule";
        public const string EnableBackupSchedule = "EnableBackupSchedule";
        public const string DisableBackupSchedule = "DisableBackupSchedule";

        public const string RestoreBackupToNewLocation = "RestoreBackupToNewLocation";
        public const string RestoreBackupToOriginalLocation = "RestoreBackupToOriginalLocation";

        public const string DeleteRestorePoint = "DeleteRestorePoint";

        public const string CreateNetwork = "CreateNetwork";
        public const string UpdateNetwork = "UpdateNetwork";
        public const string DeleteNetwork = "DeleteNetwork";
    }
}
