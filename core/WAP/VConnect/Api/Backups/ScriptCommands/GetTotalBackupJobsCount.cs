/*
 * Holds the job-name wildcard for a command that counts backup jobs: with no arguments it covers
 * every job with the shared prefix, and with a subscription id only that subscription's jobs.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class GetTotalBackupJobsCount : BackupCommandBase
    {
        /// <summary>
        /// Pattern to use when matching Backup Job Name.
        /// </summary>
        public string NamePattern { get; set; }
        
        public GetTotalBackupJobsCount()
        {
            this.NamePattern = string.Format("{0}*", BackupJobFormats.GetAllVConnectJobNamesPrefix());
        }

        public GetTotalBackupJobsCount(string subscriptionId)
        {
            this.NamePattern = string.Format("{0}*", BackupJobFormats.GetJobNamePrefix(subscriptionId));
        }
    }
}
