/*
 * Backup command built from a restore point description: it copies the machine name, job name and
 * restore point id from BackupRestorePointIn, then adds the VMM server name and credentials.
 */
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;

namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class ValidateHyperV_VMAvailability : BackupCommandBase
    {
        public string VMName { get; set; }
        public string BackupJobName { get; set; }
        public string RestorePointId { get; set; }
        public string VMMServerName { get; set; }
        public string VMMUserName { get; set; }
        public string VMMPassword { get; set; }

        /// <summary>
        /// restorePointIn is read without a check, so a null argument throws
        /// NullReferenceException.
        /// </summary>
        public ValidateHyperV_VMAvailability(BackupRestorePointIn restorePointIn, string vmmServerName, string vmmUsername, string vmmPassword)
        {
            this.VMName = restorePointIn.VirtualMachineName;
            this.BackupJobName = restorePointIn.BackupJobName;
            this.RestorePointId = restorePointIn.Id;
            this.VMMServerName = vmmServerName;
            this.VMMUserName = vmmUsername;
            this.VMMPassword = vmmPassword;
            this.IsAutoGenerateParamVariables = true;
        }
    }
}
