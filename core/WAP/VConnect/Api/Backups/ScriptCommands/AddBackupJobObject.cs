using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    /// <summary>
    /// Base class for Add and Remove Backup Job Object
    /// </summary>
    public abstract class AddRemoveBackupJobObjectCommon : BackupCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddRemoveBackupJobObjectCommon"/> class.
        /// </summary>
        /// <param name="jobName">Name of the backup job.</param>
        public AddRemoveBackupJobObjectCommon(string jobName)
        {
            // Derived classes must expose a VMList property to satisfy this registration.
            ParamsToSplitValidation.Add("VMList");
            JobName = jobName;
        }

        /// <summary>
        /// Gets or sets the name of the job.
        /// </summary>
        /// <value>The name of the job.</value>
        public string JobName { get; set; }
    }

    /// <summary>
    /// Add backup job objects via Hyper-V 
    /// </summary>
    public class AddBackupJobObjectHyperV : AddRemoveBackupJobObjectCommon
    {
        /// <summary>
        /// Gets a list of the virtual machines to configure for backup by the job.
        /// </summary>
        protected internal List<HyperVVirtualMachine> VirtualMachines { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="AddBackupJobObjectHyperV" /> class.
        /// </summary>
        /// <param name="jobName">VConnect job name</param>
        /// <param name="vmList">List of virtual machines</param>
        /// <param name="spfConnection">The SPF Vm connection.</param>
        /// <param name="hostServerName">Name of the host to use (optional)</param>
        /// <param name="hostsFolder">The hosts folder.</param>
        /// <param name="vmmServer">The VMM server.</param>
        public AddBackupJobObjectHyperV(string jobName, List<string> vmList, SpfVmCloudConnection spfConnection,
            string hostServerName = null, string hostsFolder = null, string vmmServer = null)
            : base(jobName)
        {
            HostServerName = hostServerName;
            // The VMM login comes from the SPF stamp. The vmmServer argument is never used.
            VmmServerName = spfConnection.VmmStampName;
            VmmServerUserName = spfConnection.VmmStampUserName;
            VmmServerPassword = spfConnection.VmmStampPassword;
            HostsFolder = hostsFolder;
            VMList = vmList;
        }
        /// <summary>
        /// Gets or sets the VM list.
        /// </summary>
        /// <value>The VM list.</value>
        public List<string> VMList { get; set; }
        /// <summary>
        /// Gets the virtual machines as lit of string.
        /// </summary>
        /// <param name="virtualMachines">The virtual machines.</param>
        /// <returns> a list of virtual machines </returns>
        public static List<String> GetVMList(List<HyperVVirtualMachine> virtualMachines)
        {
            var res = new List<string>();
            if (virtualMachines != null)
            {
                // Each VM becomes "Name:Id:Path", for example "vm1:42:C:\VMs". The path may itself
                // contain ":", so only the first two separators can be trusted when parsing. A
                // null input gives an empty list.
                res.AddRange(virtualMachines.Select(vm => vm.Name + ":" + vm.Id + ":" + vm.Path));
            }
            return res;
        }

        /// <summary>
        /// Gets or sets the name of the host server.
        /// </summary>
        /// <value>The name of the host server.</value>
        public string HostServerName { get; set; }
        /// <summary>
        /// Gets or sets the hosts folder.
        /// </summary>
        /// <value>The hosts folder.</value>
        public string HostsFolder { get; set; }

        /// <summary>
        /// Gets or sets the name of the VMM server.
        /// </summary>
        /// <value>The name of the VMM server.</value>
        public string VmmServerName { get; set; }

        /// <summary>
        /// Gets or sets the VMM server user name.
        /// </summary>
        /// <value>The VMM server user name.</value>
        public string VmmServerUserName { get; set; }

        /// <summary>
        /// Gets or sets the VMM server password.
        /// </summary>
        /// <value>The VMM server password.</value>
        public string VmmServerPassword { get; set; }
    }

    /// <summary>
    /// Add  backup job objects command. This is the one for VMWARE
    /// </summary>
    public class AddBackupJobObjectVMWare : AddRemoveBackupJobObjectCommon
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddBackupJobObjectVMWare" /> class.
        /// </summary>
        /// <param name="jobName">VConnect job name</param>
        /// <param name="vmListInfo">The VM list and folders.</param>
        /// <param name="hostServerName">Name of the host server.</param>
        /// <param name="dataCenter">The data center (optional)</param>
        /// <param name="cluster">The cluster (optional).</param>
        public AddBackupJobObjectVMWare(string jobName, BackupJobVMList vmListInfo, string hostServerName = null, string dataCenter = null, string cluster = null)
            : base(jobName)
        {
            // VMListInfo holds the VMware selection, yet the base class still registers "VMList"
            // for split validation.
            HostServerName = hostServerName;
            DataCenter = dataCenter;
            Cluster = cluster;
            VMListInfo = vmListInfo;
        }
        /// <summary>
        /// Gets or sets the VM folder and vm list.
        /// </summary>
        /// <value>The VM folder.</value>
        public BackupJobVMList VMListInfo { get; set; }
        /// <summary>
        /// Gets or sets the name of the host server.
        /// </summary>
        /// <value>The name of the host server.</value>
        public string HostServerName { get; set; }
        /// <summary>
        /// Gets or sets the data center.
        /// </summary>
        /// <value>The data center.</value>
        public string DataCenter { get; set; }
        /// <summary>
        /// Gets or sets the cluster.
        /// </summary>
        /// <value>The cluster.</value>
        public string Cluster { get; set; }
    }
}
