/*
 * Backup command that identifies a machine by id and name and limits the jobs it touches to those
 * whose names match the subscription's prefix followed by the * wildcard.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class RemoveVMFromBackupJobs : BackupCommandBase
    {
        public string VMName { get; set; }
        public string VMId { get; set; }
        /// <summary>
        /// Pattern to use when matching Backup Job Name.
        /// </summary>
        public string JobNamePattern { get; set; }

        public RemoveVMFromBackupJobs(string subscriptionId, string vmId, string vmName)
        {
            this.JobNamePattern = string.Format("{0}*", BackupJobFormats.GetJobNamePrefix(subscriptionId));
            this.VMId = vmId;
            this.VMName = vmName;
        }
    }
}
