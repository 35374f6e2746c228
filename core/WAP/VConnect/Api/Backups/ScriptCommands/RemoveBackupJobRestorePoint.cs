/*
 * Backup command aimed at one job and machine; restorePointId may be left out, which leaves
 * RestorePointId null.
 */
namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class RemoveBackupJobRestorePoint : BackupCommandBase
    {
        public string JobName { get; set; }
        public string VMName { get; set; }
        public string RestorePointId { get; set; }

        public RemoveBackupJobRestorePoint(string jobName, string vmName, string restorePointId = null)
        {
            this.JobName = jobName;
            this.VMName = vmName;
            this.RestorePointId = restorePointId;
        }
    }

}
