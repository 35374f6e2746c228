/*
 * VMware restore command that adds resource pool, folder, root folder path, datastore, datacenter
 * and runtime host to the common restore inputs and names its own script file. Its constructor
 * never passes VMM values, so those stay at the base's empty-string defaults.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using System.Management.Automation.Runspaces;

namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public class RestoreVMVMware : RestoreVMCommon
    {
        /// <summary>
        /// Overrides the script file chosen higher up the hierarchy.
        /// </summary>
        protected override string ScriptFile
        {
            get
            {
                return "RestoreVMVMware.ps1";
            }
        }
        public string ResourcePoolName { get; set; }
        public string FolderName { get; set; }
        public string RootFolderPath { get; set; }
        public string DataStoreName { get; set; }
        public string Datacenter { get; set; }
        public string VMRuntimeHostName { get; set; }

        public RestoreVMVMware(string jobName,
                               string vmName,
                               string restorePointId,
                               string hostServerName,
                               string vmRuntimeHostName,
                               string datacenter,
                               bool isRestoreToNewLocation,
                               string newVMName,
                               string resourcePoolName,
                               string folderName,
                               string rootFolderPath,
                               string dataStoreName,
                               string reason = null,
                               bool isRunAsync = true,
                               bool isPowerUp = false)
            : base(jobName, vmName, restorePointId, hostServerName, isRestoreToNewLocation, newVMName, reason, isRunAsync, isPowerUp)
        {
            this.ResourcePoolName = resourcePoolName;
            this.FolderName = folderName;
            // Normalised before storing: null or empty becomes null, and otherwise each forward
            // slash turns into a backslash, e.g. dc/vm/team becomes dc\vm\team.
            this.RootFolderPath = this.GetRootFolderPath(rootFolderPath);
            this.DataStoreName = dataStoreName;
            this.Datacenter = datacenter;
            this.VMRuntimeHostName = vmRuntimeHostName;
        }
        private string GetRootFolderPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            return path.Replace('/', '\\');
        }
    }
}
