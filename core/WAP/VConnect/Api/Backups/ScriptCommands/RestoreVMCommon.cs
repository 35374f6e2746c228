/*
 * Collects the inputs for restoring a machine from a restore point: the job, machine and point,
 * the target host, whether to restore to a new location under a new name, power-on and async
 * flags, a reason, and optional VMM server name and credentials. RestoreVMVMware builds on it with
 * VMware placement details.
 */
namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class RestoreVMCommon : BackupCommandBase
    {
        public string JobName { get; set; }
        public string VMName { get; set; }
        public string RestorePointId { get; set; }
        public string HostServerName { get; set; }
        public bool IsRestoreToNewLocation { get; set; }
        public string NewVMName { get; set; }
        public bool IsPowerUp { get; set; }
        public string Reason { get; set; }
        public bool IsRunAsync { get; set; }
        public string VMMServerName { get; set; }
        public string VMMUserName { get; set; }
        public string VMMPassword { get; set; }

        /// <summary>
        /// Defaults: async run on, power-up off, reason null, and the VMM values empty strings
        /// rather than null.
        /// </summary>
        public RestoreVMCommon(string jobName, 
                               string vmName, 
                               string restorePointId, 
                               string hostServerName, 
                               bool isRestoreToNewLocation, 
                               string newVMName, 
                               string reason = null, 
                               bool isRunAsync = true, 
                               bool isPowerUp = false,
                               string vmmServerName = "",
                               string vmmUserName = "",
                               string vmmPassword = "")
        {
            this.JobName = jobName;
            this.VMName = vmName;
            this.RestorePointId = restorePointId;
            this.HostServerName = hostServerName;
            this.IsPowerUp = isPowerUp;
            this.IsRunAsync = isRunAsync;
            this.Reason = reason;
            this.IsRestoreToNewLocation = isRestoreToNewLocation;
            this.NewVMName = newVMName;
            this.VMMServerName = vmmServerName;
            this.VMMUserName = vmmUserName;
            this.VMMPassword = vmmPassword;

            // IsRunAsync, IsPowerUp - Parameters passed with naming convention
            this.IsAutoGenerateParamVariables = true;
        }
    }
}
