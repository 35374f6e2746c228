using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups
{
    /// <summary>
    /// A backup connection with the platforms it backs up; the flags come from the connection's
    /// custom properties.
    /// </summary>
    public class BackupSettings : PlatformConnectionImplBase
    {
        public bool IsHyperVBackupsEnabled { get; set; }
        public bool IsVMwareBackupsEnabled { get; set; }
        public bool IsVMCloudBackupsEnabled { get; set; }
        public bool IsVConnectHyperVBackupsEnabled { get; set; }

        public BackupSettings()
        {
        }

        public BackupSettings(IConnectionData data)
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }
}
