/*
 * Summarizes a backup connection as one subscription sees it. It exposes fixed Type and Status
 * strings and an id that joins the connection and the subscription. When built from stored
 * connection data, it copies the common flags. Then, depending on the backup provider, it builds
 * the matching Veeam or Commvault output object and reads one provider-specific setting from it.
 */
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class BackupConnectionBasicInfo
    {
        public string id
        {
            get 
            { 
                // Joins connection and subscription with a colon, so 5 and "abc" give "5:abc".
                // While SubscriptionId is null the result is "5:".
                return String.Format("{0}:{1}", ConnectionId.ToString(), SubscriptionId); 
            }
        }

        public string Type
        {
            get
            {
                return "VConnectBackupConnection";
            }
        }

        public string Status
        {
            get
            {
                // Always "Enabled", whatever the IsEnabled flags hold.
                return "Enabled";
            }
        }

        public string name
        {
            get
            {
                return id;
            }
        }

        public string displayName
        {
            get
            {
                return ConnectionName;
            }
        }

        public int ConnectionId { get; set; }
        public string ConnectionName { get; set; }
        public string SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }
        public ConnectionTypeEnum ConnectionType { get; set; }
        public bool IsAllowManagement { get; set; }
        public bool IsEnabledForProvisioning { get; set; }
        public bool IsEnabledForServiceRequests { get; set; }
        public string BackupRepositoryName { get; set; }
        public string StoragePolicyId { get; set; }

        public BackupConnectionBasicInfo()
        {
        }

        public BackupConnectionBasicInfo(int connectionId, string connectionName)
        {
            this.ConnectionId = connectionId;
            this.ConnectionName = connectionName;
        }

        public BackupConnectionBasicInfo(IConnectionData c)
        {
            // SubscriptionId and SubscriptionName are not set here; the caller must assign them.
            ConnectionId = c.ConnectionId;
            ConnectionName = c.ConnectionName;
            ConnectionType = c.ConnectionType;
            IsAllowManagement = c.IsAllowManagement;
            IsEnabledForProvisioning = c.IsEnabledForProvisioning;
            IsEnabledForServiceRequests = c.IsEnabledForServiceRequests;

            // Veeam connections fill only BackupRepositoryName and Commvault connections fill only
            // StoragePolicyId. Any other connection type leaves both null.
            switch (c.ConnectionType)
            {
                case ConnectionTypeEnum.Veeam:
                    BackupRepositoryName = new VeeamBackupConnectionOut(c).BackupRepository;
                    break;
                case ConnectionTypeEnum.Commvault:
                    StoragePolicyId = new CommvaultConnectionOut(c).StoragePolicyId;
                    break;
            }
        }
    }
}
