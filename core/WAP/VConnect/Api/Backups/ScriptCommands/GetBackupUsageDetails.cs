/*
 * Backup command whose job-name pattern is the literal VConnect:: followed by *, not built through
 * BackupJobFormats.
 */
namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class GetBackupUsageDetails : BackupCommandBase
    {
        public string JobNamePattern { get; set; }

        public GetBackupUsageDetails()
        {
            this.JobNamePattern = string.Format("{0}*", "VConnect::");
        }
    }
}
