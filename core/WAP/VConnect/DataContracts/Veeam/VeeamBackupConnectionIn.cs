using System;
using System.Collections.Generic;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.Veeam
{
    /// <summary>
    /// Incoming Veeam backup connection: the backup server, its login and the VM cloud servers.
    /// </summary>
    public class VeeamBackupConnectionIn : BackupSettings
    {
        public string BackupServerName { get; set; }
        public string BackupUserName { get; set; }
        public string BackupPassword { get; set; }
        public bool BackupServerIsUseSSL { get; set; }
        public int BackupServerPort { get; set; }
        public string BackupRepository { get; set; }
        public VMCloudConnectionDetailsIn VMCloudServerInfo { get; set; }

        public VeeamBackupConnectionIn()
        {
            ConnectionType = ConnectionTypeEnum.Veeam;
            CreatedTime = DateTime.UtcNow;
            LastUpdatedTime = DateTime.UtcNow;
        }

        public VeeamBackupConnectionIn(IConnectionData data) : base(data)
        {
        }

        /// <summary>
        /// From the backup settings kept as application settings before backup connections.
        /// </summary>
        public VeeamBackupConnectionIn(IDictionary<string, string> settings) : this()
        {
            DataMapper.FillProperties(this, settings);
        }
    }
}
