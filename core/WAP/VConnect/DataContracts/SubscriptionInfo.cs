/*
 * A plain implementation of ISubscriptionData. It holds a subscription's identity, admins,
 * lifecycle and deletion state, and its quotas for cores, memory, storage, VMs, snapshots,
 * networks, backup jobs and restore points. It also holds folder and resource pool names. Fields
 * are set one by one, or copied in a single step from another ISubscriptionData.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class SubscriptionInfo : ISubscriptionData
    {        
        public string AdminId { get; set; }
        public string CoAdminIds { get; set; }
        public int CoresQuota { get; set; }
        public DateTime CreatedTime { get; set; }
        /// <summary>
        /// The DateTime fields are non-nullable and hold DateTime.MinValue until they are assigned.
        /// </summary>
        public DateTime DeletedTime { get; set; }
        public bool IsCleanupCompletedAfterDelete { get; set; }
        public bool IsDeleted { get; set; }
        public string LastErrorMessage { get; set; }
        public int LifeCycleState { get; set; }
        public long MemoryMBQuota { get; set; }
        public long StorageGBQuota { get; set; }
        public DateTime QuotaUpdatedTime { get; set; }
        public string ResourcePoolName { get; set; }
        public string FolderName { get; set; }
        public int SnapshotsPerVMQuota { get; set; }
        public int State { get; set; }
        public string SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }
        public int TotalBackupJobsQuota { get; set; }
        public int RestorePointsPerBackupQuota { get; set; }
        public int TotalVMCountQuota { get; set; }
        public int TotalNetworksQuota { get; set; }
        public DateTime UpdatedTime { get; set; }
        public string RootFolderPathForVMFolders { get; set; }


        public SubscriptionInfo()
        {
        }

        /// <summary>
        /// Copies another ISubscriptionData through DataMapper.Map. Chaining to this() adds
        /// nothing, because the parameterless constructor is empty.
        /// </summary>
        public SubscriptionInfo(ISubscriptionData data)
            : this()
        {
            DataMapper.Map<ISubscriptionData, SubscriptionInfo>(data, this);
        }


    }
}
