namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System;

    /// <summary>
    /// Public interface for IRawUsageData, which saves raw usage data.
    /// </summary>
    public interface IRawUsageData
    {
        /// <summary>
        /// Gets or sets AllocatedCPUCores.
        /// </summary>
        int AllocatedCPUCores { get; set; }

        /// <summary>
        /// Gets or sets AllocatedMemoryMB.
        /// </summary>
        long AllocatedMemoryMB { get; set; }

        /// <summary>
        /// Gets or sets ComputeCores.
        /// </summary>
        int ComputeCores { get; set; }

        /// <summary>
        /// Gets or sets ComputeInstanceName.
        /// </summary>
        string ComputeInstanceName { get; set; }

        /// <summary>
        /// Gets or sets ConsumerMemoryMB.
        /// </summary>
        long ConsumerMemoryMB { get; set; }

        /// <summary>
        /// Gets or sets DiskSizeMB.
        /// </summary>
        long DiskSizeMB { get; set; }

        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        long Id { get; set; }

        /// <summary>
        /// Gets or sets UsageEndTime.
        /// </summary>
        DateTime? UsageEndTime { get; set; }

        /// <summary>
        /// Gets or sets UsageStartTime.
        /// </summary>
        DateTime UsageStartTime { get; set; }

        /// <summary>
        /// Gets or sets VMConfigId.
        /// </summary>
        int VMConfigId { get; set; }
    }
}
