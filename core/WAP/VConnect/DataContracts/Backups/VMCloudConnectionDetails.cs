using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups
{
    /// <summary>
    /// The SPF and VMM servers a backup connection reaches its Hyper-V VM clouds through.
    /// </summary>
    public class VMCloudConnectionDetailsIn
    {
        public string SPFServerUrl { get; set; }
        public string SPFServerUsername { get; set; }
        public string SPFServerPassword { get; set; }
        public string VMMServerName { get; set; }
        public string VmmStampId { get; set; }
        public string VMMServerUsername { get; set; }
        public string VMMServerPassword { get; set; }
        public string ConnectionOwnerTenantId { get; set; }
    }

    /// <summary>
    /// Outgoing form of the VM cloud servers: no passwords.
    /// </summary>
    public class VMCloudConnectionDetailsOut
    {
        public string SPFServerUrl { get; set; }
        public string SPFServerUsername { get; set; }
        public string VMMServerName { get; set; }
        public string VmmStampId { get; set; }
        public string VMMServerUsername { get; set; }

        public VMCloudConnectionDetailsOut()
        {
        }

        public VMCloudConnectionDetailsOut(IConnectionData data)
        {
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }
}
