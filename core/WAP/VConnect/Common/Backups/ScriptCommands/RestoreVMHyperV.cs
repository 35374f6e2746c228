using System.Management.Automation;
using System.Management.Automation.Runspaces;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using Microsoft.Win32;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;


namespace SelbeLix.WAP.VConnect.Common.Backups.ScriptCommands
{
    /// <summary>
    /// Restore Virtual Machine in Hyper-V
    /// </summary>
    public class RestoreVMHyperV : RestoreVMCommon
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RestoreVMHyperV"/> class.
        /// </summary>
        /// <param name="vmName">Name of the VM.</param>
        /// <param name="restorePointId">The restore point id.</param>
        /// <param name="isRestoreToNewLocation">If true - Restore to another location</param>
        /// <param name="newVMName">Name of the new VM to be created, if isRestoreToNewLocation is selected</param>
        /// <param name="restoreToPath">Location to restore the VM</param>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="hostServerName">Host on which to restore to</param>
        public RestoreVMHyperV(string jobName, string vmName, string restorePointId, string hostServerName, bool isRestoreToNewLocation, string newVMName, string restoreToPath, 
            string reason = null, bool isRunAsync = true, bool isPowerUp = false, string vmmServerName = "", string vmmUserName = "", string vmmPassword = "") :
            base(jobName, vmName ,restorePointId, hostServerName, isRestoreToNewLocation, newVMName , reason, isRunAsync, isPowerUp, vmmServerName, vmmUserName, vmmPassword)
        {
            // RestoreToPath is only meaningful for the new-location script. The original-location
            // restore still receives it.
            RestoreToPath = restoreToPath;
        }

        /// <summary>
        /// Gets or Sets the restore to path of the VM.
        /// </summary>
        /// <value>The restore to path of the VM.</value>
        public string RestoreToPath { get; set; }

        /// <summary>
        /// Script file to use
        /// </summary>
        protected override string ScriptFile
        {
            get
            {
                // The flag chooses between two separate scripts, so the restore-to-new-location
                // parameters are ignored unless it is true.
                return this.IsRestoreToNewLocation ? "RestoreVMHyperV_NewLocation.ps1" : "RestoreVMHyperV_OriginalLocation.ps1";
            }
        }
    }
}
