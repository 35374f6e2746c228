/*
 * Presents a Veeam backup connection built on BackupSettings. It adds server, user, SSL, port and
 * repository fields, "Enabled"/"Disabled" text for the VMware and Hyper-V backup flags, and
 * lowercase id, name and displayName taken from the connection id and name. The record constructor
 * first maps the connection record, then its custom properties, passing the record's encryption
 * flag and a key name. It then builds VMCloudServerInfo from the same record if mapping left it
 * null.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;

namespace SelbeLix.WAP.VConnect.DataContracts.Veeam
{
    public class VeeamBackupConnectionOut : BackupSettings
    {
        public string Type
        {
            get
            {
                return "VeeamConnection";
            }
        }

        public string id => ConnectionId.ToString();

        public string name => id;

        public string displayName => ConnectionName;

        /// <summary>
        /// Always reads Veeam, and the setter ignores assignments, so neither mapping nor callers
        /// can change it.
        /// </summary>
        public override ConnectionTypeEnum ConnectionType { get => ConnectionTypeEnum.Veeam; set { } }

        public string BackupServerName { get; set; }
        public string BackupUserName { get; set; }
        public bool BackupServerIsUseSSL { get; set; }
        public string BackupServerPort { get; set; }
        public string BackupRepository { get; set; }

        /// <summary>
        /// Only a false flag gives "Disabled"; any other value reads "Enabled".
        /// </summary>
        public string VMwareStatus
        {
            get
            {
                if (IsVMwareBackupsEnabled == false)
                {
                    return "Disabled";
                }
                return "Enabled";
            }
        }

        public string HyperVStatus
        {
            get
            {
                if (IsHyperVBackupsEnabled == false)
                {
                    return "Disabled";
                }
                return "Enabled";
            }
        }

        public VMCloudConnectionDetailsOut VMCloudServerInfo { get; set; }

        /// <summary>
        /// Sets both times to the current UTC time; the other two constructors do not set them.
        /// </summary>
        public VeeamBackupConnectionOut()
        {
            CreatedTime = DateTime.UtcNow;
            LastUpdatedTime = DateTime.UtcNow;
        }

        public VeeamBackupConnectionOut(IConnectionData data)
        {
            DataMapper.Map(data, this);
            // Runs after Map, so any property both calls set ends up with the custom-property
            // value.
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));

            if (VMCloudServerInfo == null)
            {
                VMCloudServerInfo = new VMCloudConnectionDetailsOut(data);
            }
        }

        /// <summary>
        /// Maps only; VMCloudServerInfo and the timestamps are left as the mapping sets them.
        /// </summary>
        public VeeamBackupConnectionOut(AzureConnection data)
        {
            DataMapper.Map(data, this);
        }
    }
}
