using SelbeLix.WAP.VConnect.Api.Backups;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ScriptExtensions.Backups.ScriptCommands
{
    /// <summary>
    /// Get the host info of a given virtual machine
    /// </summary>
    public class GetHyperVVmsHostInfo : BackupCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetHyperVVmsHostInfo"/> class.
        /// </summary>
        /// <param name="connection">The SPF VM connection.</param>
        /// <param name="vmIds">The uniq id of the VMs</param>
        public GetHyperVVmsHostInfo(SpfVmCloudConnection connection, List<string> vmIds)
        {
            // The stamp name and credentials of the SPF connection serve as the VMM server login.
            VmmServerName = connection.VmmStampName;
            VmmUserName = connection.VmmStampUserName;
            VmmPassword = connection.VmmStampPassword;
            VmIds = vmIds;
            IsAutoGenerateParamVariables = true;
        }

        /// <summary>
        /// Gets or sets the VMM server name.
        /// </summary>
        /// <value>The name of the VMM server.</value>
        public string VmmServerName { get; set; }

        /// <summary>
        /// Gets or sets the VMM user name.
        /// </summary>
        /// <value>The VMM user name.</value>
        public string VmmUserName { get; set; }

        /// <summary>
        /// Gets or sets the VMM password.
        /// </summary>
        /// <value>The VMM password.</value>
        public string VmmPassword { get; set; }

        /// <summary>
        /// Gets or sets the Uniq ids of the VMs
        /// </summary>
        /// <value>The VM uniq id.</value>
        public List<string> VmIds { get; set; }
    }
}
