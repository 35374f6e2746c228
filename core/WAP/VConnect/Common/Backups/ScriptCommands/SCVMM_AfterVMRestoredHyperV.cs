using SelbeLix.WAP.VConnect.Api.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups;

namespace SelbeLix.WAP.VConnect.Common.Backups.ScriptCommands
{
    /// <summary>
    /// Move a Virtual Machine using SCVMM in Hyper-V - Calling it after VM Restore
    /// </summary>
    public class SCVMM_AfterVMRestoredHyperV : BackupCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCVMM_AfterVMRestoredHyperV"/> class.
        /// </summary>
        /// <param name="newVMName">Name of the new VM.</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="ownerUserId">The owner user id.</param>
        /// <param name="cloud">The cloud.</param>
        /// <param name="vmCloudServerInfo">VM cloud connection information</param>
        public SCVMM_AfterVMRestoredHyperV(string newVMName, string subscriptionId, string ownerUserId, string cloud, VMCloudConnectionDetailsIn vmCloudServerInfo)
        {
            // Every property is exposed to the script as a variable of the same name, because
            // IsAutoGenerateParamVariables is set. Renaming a property breaks the script.
            NewVMName = newVMName;
            SubscriptionId = subscriptionId;
            OwnerUserId = ownerUserId;
            CloudId = cloud;
            // The VMM credentials are copied once from the connection details. A null
            // vmCloudServerInfo throws NullReferenceException.
            VMMServerName = vmCloudServerInfo.VMMServerName;
            VMMUserName = vmCloudServerInfo.VMMServerUsername;
            VMMPassword = vmCloudServerInfo.VMMServerPassword;
            IsAutoGenerateParamVariables = true;
        }

        /// <summary>
        /// Gets or sets the subscription id.
        /// </summary>
        /// <value>The subscription id.</value>
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets the VMM server name.
        /// </summary>
        /// <value>The VMM server name.</value>
        public string VMMServerName { get; set; }

        /// <summary>
        /// Gets or sets the VMM user name.
        /// </summary>
        /// <value>The VMM user name.</value>
        public string VMMUserName { get; set; }

        /// <summary>
        /// Gets or sets the VMM password.
        /// </summary>
        /// <value>The VMM password.</value>
        public string VMMPassword { get; set; }

        /// <summary>
        /// Gets or sets the new name of the VM.
        /// </summary>
        /// <value>The name of the new VM.</value>
        public string NewVMName { get; set; }

        /// <summary>
        /// Gets or sets the owner user id.
        /// </summary>
        /// <value>The owner user id.</value>
        public string OwnerUserId { get; set; }

        /// <summary>
        /// Gets or sets the cloud id.
        /// </summary>
        /// <value>The cloud id</value>
        public string CloudId { get; set; }
    }
}
