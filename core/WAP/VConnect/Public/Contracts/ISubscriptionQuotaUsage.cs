namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// Public interface for ISubscriptionQuotaUsage.
    /// </summary>
    public interface ISubscriptionQuotaUsage
    {
        /// <summary>
        /// Gets or sets CPU Cores used.
        /// </summary>
        int CPUCoresUsed { get; set; }

        /// <summary>
        /// Gets or sets MemoryMB used.
        /// </summary>
        long MemoryMBUsed { get; set; }

        /// <summary>
        /// Gets or sets storageGBUsed.
        /// </summary>
        long StorageGBUsed { get; set; }

        /// <summary>
        /// Gets or sets CPUCoresQuota.
        /// </summary>
        int CPUCoresQuota { get; set; }

        /// <summary>
        /// Gets or sets MemoryMBQuota.
        /// </summary>
        long MemoryMBQuota { get; set; }

        /// <summary>
        /// Gets or sets StorageGBQuota.
        /// </summary>
        long StorageGBQuota { get; set; }

        /// <summary>
        /// Gets or sets VMCountUsed.
        /// </summary>
        int VMCountUsed { get; set; }

        /// <summary>
        /// Gets or sets VMCountQuota.
        /// </summary>
        int VMCountQuota { get; set; }

        /// <summary>
        /// IsQuotaConsumed.
        /// </summary>
        /// <param name="errorMessage">Quota exceeded error message.</param>
        /// <returns>True if quota consumed, false otherwise.</returns>
        bool IsQuotaConsumed(out string errorMessage);

        /// <summary>
        /// IsWithinLimits.
        /// </summary>
        /// <param name="cpuCores">cpuCores.</param>
        /// <param name="memoryMB">memoryMB.</param>
        /// <param name="vmCount">vmCount.</param>
        /// <param name="storageGB">storageGB.</param>
        /// <param name="errorMessage">Quota exceeded error message.</param>
        /// <returns>True if within limits, false otherwise.</returns>
        bool IsWithinLimits(int cpuCores, long memoryMB, int vmCount, long storageGB, out string errorMessage);
    }
}
