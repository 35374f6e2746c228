namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System;

    /// <summary>
    /// ISubscription.
    /// </summary>
    public interface ISubscriptionData
    {
        /// <summary>
        /// Admin created this subscription.
        /// </summary>
        string AdminId { get; set; }

        /// <summary>
        /// Co-Admin's for this subscription.
        /// </summary>
        string CoAdminIds { get; set; }

        /// <summary>
        /// Cores Quota.
        /// </summary>
        int CoresQuota { get; set; }

        /// <summary>
        /// Created Time.
        /// </summary>
        DateTime CreatedTime { get; set; }

        /// <summary>
        /// Deleted Time.
        /// </summary>
        DateTime DeletedTime { get; set; }

        /// <summary>
        /// Indicate the current state of delete process
        /// </summary>
        bool IsCleanupCompletedAfterDelete { get; set; }

        /// <summary>
        /// IsDeleted.
        /// </summary>
        bool IsDeleted { get; set; }

        /// <summary>
        /// LastErrorMessage.
        /// </summary>
        string LastErrorMessage { get; set; }

        /// <summary>
        /// LifeCycleState.
        /// </summary>
        int LifeCycleState { get; set; }

        /// <summary>
        /// MemoryMB Quota.
        /// </summary>
        long MemoryMBQuota { get; set; }
        
        /// <summary>
        /// Storage Quota.
        /// </summary>
        long StorageGBQuota { get; set; }

        /// <summary>
        /// QuotaUpdatedTime.
        /// </summary>
        DateTime QuotaUpdatedTime { get; set; }

        /// <summary>
        /// ResourcePoolName.
        /// </summary>
        string ResourcePoolName { get; set; }

        /// <summary>
        /// FolderName.
        /// </summary>
        string FolderName { get; set; }

        /// <summary>
        /// SnapshotsPerVMQuota.
        /// </summary>
        int SnapshotsPerVMQuota { get; set; }

        /// <summary>
        /// State.
        /// </summary>
        int State { get; set; }

        /// <summary>
        /// Subscription Id.
        /// </summary>
        string SubscriptionId { get; set; }

        /// <summary>
        /// Subscription name.
        /// </summary>
        string SubscriptionName { get; set; }

        /// <summary>
        /// TotalBackupJobsQuota.
        /// </summary>
        int TotalBackupJobsQuota { get; set; }

        /// <summary>
        /// RestorePointsPerBackupQuota.
        /// </summary>
        int RestorePointsPerBackupQuota { get; set; }

        /// <summary>
        /// Maximum Number of VM's in this subscription.
        /// </summary>
        int TotalVMCountQuota { get; set; }

        /// <summary>
        /// Maximum Number of networks in this subscription.
        /// </summary>
        int TotalNetworksQuota { get; set; }

        /// <summary>
        /// Updated Time.
        /// </summary>
        DateTime UpdatedTime { get; set; }

        /// <summary>
        /// Gets or sets the RootFolderPathForVMFolders.
        /// </summary>
        string RootFolderPathForVMFolders { get; set; }
    }
}
