/*
 * Backup command naming one job to remove by both name and id; neither value is checked here.
 */
namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class RemoveBackupJob : BackupCommandBase
    {
        public string JobName { get; set; }
        public string JobId { get; set; }

        public RemoveBackupJob(string jobName, string jobId)
        {
            this.JobName = jobName;
            this.JobId = jobId;
        }
    }
}
