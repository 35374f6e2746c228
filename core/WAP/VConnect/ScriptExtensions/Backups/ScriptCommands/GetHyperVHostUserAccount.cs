using SelbeLix.WAP.VConnect.Api.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups;

namespace SelbeLix.WAP.VConnect.ScriptExtensions.Backups.ScriptCommands
{
    /// <summary>
    /// Get the user account of a Hyper-V host
    /// </summary>
    public class GetHyperVHostUserAccount : BackupCommandBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GetHyperVHostUserAccount"/> class.
        /// </summary>
        /// <param name="connection">The VMM cloud connection.</param>
        /// <param name="hostName">Name of the host.</param>
        public GetHyperVHostUserAccount(VMCloudConnectionDetailsIn connection, string hostName)
        {
            // The VMM credentials come from VMM cloud connection details rather than from an SPF
            // connection.
            VmmServerName = connection.VMMServerName;
            VmmUserName = connection.VMMServerUsername;
            VmmPassword = connection.VMMServerPassword;
            HostName = hostName;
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
        /// Gets or sets the name of the host.
        /// </summary>
        /// <value>The name of the host.</value>
        public string HostName { get; set; }
    }
}
