using SelbeLix.WAP.VConnect.Api.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;

namespace SelbeLix.WAP.VConnect.Common.Backups.ScriptCommands
{
    /// <summary>
    /// Move a Virtual Machine using SCVMM in Hyper-V - Calling it before VM Restore
    /// </summary>
    public class SCVMM_BeforeVMRestoredHyperV : BackupCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SCVMM_BeforeVMRestoredHyperV"/> class.
        /// </summary>
        /// <param name="newVMName">Name of the new VM.</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="ownerUserId">The owner user id.</param>
        /// <param name="cloud">The cloud.</param>
        /// <param name="origHostName">Original host name.</param>
        /// <param name="origVMName">Original VM name.</param>
        /// <param name="origVMId">Original VM id.</param>
        /// <param name="origVMLocation">Original VM location.</param>
        /// <param name="vmmServerName">Name of the VMM server.</param>
        /// <param name="vmmUserName">Name of the VMM user.</param>
        /// <param name="vmmPassword">The VMM password.</param>
        public SCVMM_BeforeVMRestoredHyperV(string newVMName, string subscriptionId, string ownerUserId, string cloud, string origHostName, string origVMName, string origVMId, string origVMLocation,
             string vmmServerName, string vmmUserName, string vmmPassword)
        {
            // The Orig* values describe the VM before the restore. They are passed to the script
            // by property name, because of IsAutoGenerateParamVariables.
            NewVMName = newVMName;
            SubscriptionId = subscriptionId;
            OwnerUserId = ownerUserId;
            CloudId = cloud;
            OrigHostName = origHostName;
            OrigVMName = origVMName;
            OrigVMId = origVMId;
            // The property name differs from the parameter name (OrigVMLocationPath against
            // origVMLocation). The script sees the property name.
            OrigVMLocationPath = origVMLocation;
            VMMServerName = vmmServerName;
            VMMUserName = vmmUserName;
            VMMPassword = vmmPassword;
            // Without this flag, the properties are not handed to the script as variables.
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

        /// <summary>
        /// Gets or sets the original host name.
        /// </summary>
        /// <value>The original name of the host.</value>
        public string OrigHostName { get; set; }

        /// <summary>
        /// Gets or sets the name of the original VM.
        /// </summary>
        /// <value>The name of the original VM.</value>
        public string OrigVMName { get; set; }

        /// <summary>
        /// Gets or sets the original VM id.
        /// </summary>
        /// <value>The original id of the VM.</value>
        public string OrigVMId { get; set; }

        /// <summary>
        /// Gets or sets the original VM location path.
        /// </summary>
        /// <value>The original VM location path.</value>
        public string OrigVMLocationPath { get; set; }
    }

}
