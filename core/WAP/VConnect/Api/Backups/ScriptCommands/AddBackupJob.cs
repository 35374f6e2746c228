namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    using System.Collections.Generic;
    using DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
    using SelbeLix.WAP.Common;

    /// <summary>
    /// Base class for the add or update backup job commands
    /// </summary>
    public abstract class AddBackupJobCommon : BackupCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddBackupJobCommon" /> class.
        /// </summary>
        /// <param name="jobName">VConnect job name</param>
        /// <param name="jobDescription">VConnect job description</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="totalBackupJobsQuota">The number of VMs in all the jobs for this subscription. Note this is according to the tags only - not according to execution results</param>
        /// <param name="backupRespositoryName">Name of the repository to use for this job</param>
        protected AddBackupJobCommon(string jobName, string jobDescription, string subscriptionId, int totalBackupJobsQuota, string backupRespositoryName)
 {
            // VMList is marked for split validation. Each derived class must expose a property of
            // that name.
            ParamsToSplitValidation.Add("VMList");

            JobName = jobName;
            JobDescription = jobDescription;
            BackupRepositoryName = backupRespositoryName;
            // The pattern matches every job of this subscription. For example, "abc" gives
            // "VConnect::abc::*", which lets the script count existing jobs against the quota.
            JobNamePattern = string.Format("{0}*", BackupJobFormats.GetJobNamePrefix(subscriptionId));
            TotalBackupJobsQuota = totalBackupJobsQuota;            
        }

        /// <summary>
        /// Gets or sets the name of the job.
        /// </summary>
        /// <value>The name of the job.</value>
        public string JobName { get; set; }

        /// <summary>
        /// Gets or sets the job description.
        /// </summary>
        /// <value>The job description.</value>
        public string JobDescription { get; set; }

        /// <summary>
        /// Gets or sets the job name pattern.
        /// </summary>
        /// <value>The job name pattern.</value>
        public string JobNamePattern { get; set; }

        /// <summary>
        /// Gets or sets the repository name.
        /// </summary>
        /// <value>The name of the repository.</value>
        public string BackupRepositoryName { get; set; }

        /// <summary>
        /// Gets or sets the total backup jobs quota for this subscription.
        /// </summary>
        public int TotalBackupJobsQuota { get; set; }
    }

    /// <summary>
    /// Add a backup job via Hyper-V 
    /// </summary>
    public class AddBackupJobHyperV : AddBackupJobCommon
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddBackupJobHyperV"/> class.
        /// </summary>
        /// <param name="jobName">VConnect job name</param>
        /// <param name="jobDescription">VConnect job description</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="totalBackupJobsQuota">The number of VMs in all the jobs for this subscription.</param>
        /// <param name="vmList">The virtual machine list.</param>
        /// <param name="spfConnection">The SPF Vm connection.</param>
        /// <param name="backupRespositoryName">Name of the backup respository.</param>
        /// <param name="hostServerName">Name of the host to use (optional)</param>
        /// <param name="hostsFolder">The hosts folder.</param>
        public AddBackupJobHyperV(string jobName, string jobDescription, string subscriptionId, int totalBackupJobsQuota, List<string> vmList, SpfVmCloudConnection spfConnection,
            string backupRespositoryName = null, string hostServerName = null, string hostsFolder = null) :
            base(jobName, jobDescription, subscriptionId, totalBackupJobsQuota, backupRespositoryName)
        {
            // The VMM login comes from the SPF stamp. A null spfConnection throws
            // NullReferenceException.
            HostServerName = hostServerName;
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
        /// Gets or sets the name of the host server.
        /// </summary>
        /// <value>The name of the host server.</value>
        public string HostServerName { get; set; }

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

        /// <summary>
        /// Gets or sets the hosts folder.
        /// </summary>
        /// <value>The hosts folder.</value>
        public string HostsFolder { get; set; }
    }

    /// <summary>
    /// Add or Update a backup job command. This is the one for VMWARE
    /// </summary>
    public class AddBackupJobVMWare : AddBackupJobCommon
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddBackupJobVMWare" /> class.
        /// </summary>
        /// <param name="jobName">VConnect job name</param>
        /// <param name="jobDescription">VConnect job description</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="vmListInfo">The VM list and folders.</param>
        /// <param name="totalBackupJobsQuota">The number of VMs in all the jobs for this subscription.</param>
        /// <param name="hostServerName">Name of the host server.</param>
        /// <param name="dataCenter">The data center (optional)</param>
        /// <param name="cluster">The cluster (optional).</param>
        /// <param name="backupRespositoryName">Name of the backup respository.</param>
        public AddBackupJobVMWare(string jobName, string jobDescription, string subscriptionId, int totalBackupJobsQuota, 
            BackupJobVMList vmListInfo, string hostServerName = null, string dataCenter = null, string cluster = null, 
            string backupRespositoryName = null)
            : base(jobName, jobDescription, subscriptionId, totalBackupJobsQuota, backupRespositoryName)
        {
            HostServerName = hostServerName;
            DataCenter = dataCenter;
            Cluster = cluster;
            // VMListInfo, not VMList, holds the VMware selection, yet the base class still
            // registers "VMList" for split validation.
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
