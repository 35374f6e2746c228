/*
 * Stores a subscription in Subscriptions, keyed by its string SubscriptionId. It holds state,
 * admin ids, per-resource quotas, lifecycle times, and the folder and resource pool names it uses.
 * Connections holds its SubscriptionConnectionsData rows, and custom properties come from
 * DataWithCustomPropertiesBase. GetLocationName builds a name from a prefix of AdminId and the
 * subscription id.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.DataContracts;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("Subscriptions")]
    public class SubscriptionData : DataWithCustomPropertiesBase, ISubscriptionData
    {
        [Key]
        public string SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }
        public int State { get; set; }
        public int LifeCycleState { get; set; }

        public string LastErrorMessage { get; set; }
        public string AdminId { get; set; }
        public string CoAdminIds { get; set; }

        public int CoresQuota { get; set; }
        public long MemoryMBQuota { get; set; }
        public long StorageGBQuota { get; set; }
        public int TotalBackupJobsQuota { get; set; }
        public int RestorePointsPerBackupQuota { get; set; }
        public int SnapshotsPerVMQuota { get; set; }
        public int TotalNetworksQuota { get; set; }
        public bool IsDeleted { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime UpdatedTime { get; set; }
        public DateTime QuotaUpdatedTime { get; set; }
        public DateTime DeletedTime { get; set; }
        public DateTime? LastProcessedUsageTime { get; set; }
        public bool IsCleanupCompletedAfterDelete { get; set; }

        [MaxLength(2000)]
        public string RootFolderPathForVMFolders { get; set; }

        public int TotalVMCountQuota { get; set; }

        public string ResourcePoolName { get; set; }

        // This corresponds to VM Folder created on vCenter inside Virtual machines and Templates named
        [MaxLength(128)]
        public string FolderName { get; set; }

        public virtual ICollection<SubscriptionConnectionsData> Connections { get; set; }
        
        public SubscriptionData()
        {
            // Each non-nullable time starts at SQL Server's smallest datetime so that an unset one
            // can still be saved. LastProcessedUsageTime is nullable and stays null.
            CreatedTime = SqlDateTime.MinValue.Value;
            UpdatedTime = SqlDateTime.MinValue.Value;
            QuotaUpdatedTime = SqlDateTime.MinValue.Value;
            DeletedTime = SqlDateTime.MinValue.Value;

            // Initialize default values
            TotalVMCountQuota = 10000;
        }

        /// <summary>
        /// The mapper runs after the defaults, so any TotalVMCountQuota it writes replaces the
        /// default of 10000.
        /// </summary>
        public SubscriptionData(ISubscriptionData data) : this()
        {
            DataMapper.Map(data, this);
        }

        public string GetLocationName()
        {
            // With a null or empty AdminId, location stays null and concatenation treats it as
            // empty, so subscription "s1" yields ":s1". With AdminId "abc" it yields "abc:s1".
            string location = null;

            if (!string.IsNullOrEmpty(this.AdminId))
            {
                // AdminId is cut to at most 43 characters: a 50-character AdminId keeps its first
                // 43, and a 10-character one is kept whole.
                int maxLen = this.AdminId.Length >= 43 ? 43 : this.AdminId.Length;
                location = this.AdminId.Substring(0, maxLen);
            }

            // Unique per subscription
            return location + ":" + this.SubscriptionId;
        }
    }
}
