/*
 * Defines two Commvault connection shapes. One is an outbound backup-settings view with the web
 * console URL, user name and storage policy id but no password. The other is a full platform
 * connection that also holds Hyper-V, VMware and VM cloud switches and the SPF and VMM server
 * addresses and credentials. Both set creation and update times to UTC now when built. Both can be
 * rebuilt from stored IConnectionData: matching members are copied first, then custom properties
 * read with the "PlatformConnectionsProtectKey" name are filled in.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.Commvault
{
    public class CommvaultConnectionOut : Backups.BackupSettings
    {
        /// <summary>
        /// ConnectionType always reads Commvault, and the empty setter drops any value that mapping
        /// or deserialization assigns.
        /// </summary>
        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.Commvault; } set { } }
        public string WebConsoleUrl { get; set; }
        public string UserName {get;set;}
        public string StoragePolicyId { get; set; }
        public Backups.VMCloudConnectionDetailsOut VMCloudServerInfo { get; set; }
        public CommvaultConnectionOut()
        {
            this.CreatedTime = DateTime.UtcNow;
            this.LastUpdatedTime = DateTime.UtcNow;
        }

        public CommvaultConnectionOut(IConnectionData data) : this()
        {
            DataMapper.Map(data, this);
            // FillProperties runs after Map, so the custom properties are applied on top of the
            // directly mapped members.
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }
    public class CommvaultConnection : PlatformConnectionImplBase
    {
        public string WebConsoleUrl { get; set; }
        public string UserName {get; set;}
        public string Password {get; set;}
        /// <summary>
        /// These flags and the VM cloud flag below are independent booleans, so any combination of
        /// backup targets can be on at once.
        /// </summary>
        public bool IsHyperVBackupsEnabled {get; set;}
        public bool IsVMwareBackupsEnabled {get; set;}
        public string SPFServerUrl {get; set;}
        public string SPFServerUsername {get; set;}
        public string SPFServerPassword {get; set;}
        public string VMMServerName {get; set;}
        public string VmmStampId { get; set; }
        public string VMMServerUsername {get; set;}
        public string VMMServerPassword {get; set;}
        public bool IsVMCloudBackupsEnabled { get; set; }
        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.Commvault; } set {} }
        
        public CommvaultConnection()
        {
            this.CreatedTime = DateTime.UtcNow;
            this.LastUpdatedTime = DateTime.UtcNow;
            this.ConnectionType = ConnectionTypeEnum.Commvault;
        }
        public CommvaultConnection(IConnectionData data) : this()
        {
            DataMapper.Map(data, this);
            // FillProperties runs second, so custom-property values are applied after Map has
            // copied the matching members.
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }
}
