using SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Subscription quota helper class
    /// </summary>
    public class SubscriptionQuotaHelper
    {
        /// <summary>
        /// Gets the max cpu cores.
        /// </summary>
        /// <param name="quotaUsage">The quota usage.</param>
        /// <returns></returns>
        public static int GetMaxCpuCores(SubscriptionQuotaUsage quotaUsage)
        {
            // A negative quota is passed through unchanged rather than reduced by usage. For
            // example, a quota of -1 returns -1. Otherwise a quota of 8 with 3 used returns 5.
            if (quotaUsage.CPUCoresQuota < 0)
            {
                return quotaUsage.CPUCoresQuota;
            }

            return quotaUsage.CPUCoresQuota - quotaUsage.CPUCoresUsed;
        }

        /// <summary>
        /// Gets the maximum memory size MB.
        /// </summary>
        /// <param name="quotaUsage">The quota usage.</param>
        /// <returns></returns>
        public static int GetMaximumMemorySizeMB(SubscriptionQuotaUsage quotaUsage)
        {
            // Same rule as CPU. The result is cast to int, so values outside the int range are not
            // preserved.
            if (quotaUsage.MemoryMBQuota < 0)
            {
                return (int)quotaUsage.MemoryMBQuota;
            }

            return (int)(quotaUsage.MemoryMBQuota - quotaUsage.MemoryMBUsed);
        }
    }
}
