/*
 * Backup command whose job-name pattern is the subscription's prefix plus *, so only that
 * subscription's jobs match.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class GetVMBackupUsageDetails : BackupCommandBase
    {
        public string JobNamePattern { get; set; }

        public GetVMBackupUsageDetails(string subscriptionId)
        {
            this.JobNamePattern = string.Format("{0}*", BackupJobFormats.GetJobNamePrefix(subscriptionId));
        }
    }
}
