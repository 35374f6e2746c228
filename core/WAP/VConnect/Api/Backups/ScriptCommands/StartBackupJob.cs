/*
 * Backup command that starts one job by name and id; unless told otherwise, it asks for a full
 * backup run asynchronously.
 */
namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class StartBackupJob : BackupCommandBase
    {
        public string JobId { get; set; }
        public string JobName { get; set; }
        public bool IsFullBackup { get; set; }
        public bool IsRunAsync { get; set; }

        public StartBackupJob(string jobName, string jobId, bool isFullBackup = true, bool isRunAsync = true)
        {
            this.JobName = jobName;
            this.JobId = jobId;
            this.IsFullBackup = isFullBackup;
            this.IsRunAsync = isRunAsync;
        }
    }
}
