/*
 * Holds the Commvault backup connection settings a caller submits, including password, storage
 * policy and VM cloud server details. The parameterless constructor stamps both timestamps with
 * the current UTC time. The IConnectionData constructor runs it first, then copies matching
 * members with Map and afterwards applies the stored custom properties, read with the same
 * protect-key name.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.Commvault
{
    public class CommvaultConnectionIn : Backups.BackupSettings
    {
        public string WebConsoleUrl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string StoragePolicyId { get; set; }
        public string StoragePolicyName { get; set; }
        public Backups.VMCloudConnectionDetailsIn VMCloudServerInfo { get; set; }
        public CommvaultConnectionIn()
        {
            this.CreatedTime = DateTime.UtcNow;
            this.LastUpdatedTime = DateTime.UtcNow;
        }

        public CommvaultConnectionIn(IConnectionData data) : this()
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }
}
