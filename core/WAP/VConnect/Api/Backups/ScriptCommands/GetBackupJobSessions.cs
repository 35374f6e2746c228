/*
 * Holds inputs for a command that lists backup job sessions, either for every job whose name
 * starts with a subscription's prefix, or for one job given by name and id.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class GetBackupJobSessions : BackupCommandBase
    {
        /// <summary>
        /// Pattern to use when matching Backup Job Name.
        /// </summary>
        public string NamePattern { get; set; }
        public string JobName { get; set; }
        public string JobId { get; set; }
        
        public GetBackupJobSessions(string subscriptionId)
        {
            this.NamePattern = string.Format("{0}*", BackupJobFormats.GetJobNamePrefix(subscriptionId));
        }

        public GetBackupJobSessions(string jobName, string jobId)
        {
            this.JobName = jobName;
            this.JobId = jobId;
        }
    }
}
