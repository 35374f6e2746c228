/*
 * Holds a subscription's used amounts and quotas for CPU cores, memory in MB, storage in GB and VM
 * count, and checks requests against them. IsQuotaConsumed calls IsWithinLimits with a zero
 * request, so it reports whether usage already exceeds any quota.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class SubscriptionQuotaUsage : ISubscriptionQuotaUsage
    {
        public int CPUCoresUsed { get; set; }

        public long MemoryMBUsed { get; set; }

        public long StorageGBUsed { get; set; }

        public int CPUCoresQuota { get; set; }

        public long MemoryMBQuota { get; set; }

        public long StorageGBQuota { get; set; }

        public int VMCountUsed { get; set; }

        public int VMCountQuota { get; set; }

        public bool IsQuotaConsumed(out string errorMessage)
        {
            return !IsWithinLimits(0, 0, 0, 0, out errorMessage);
        }
        /// <summary>
        /// A quota of zero or less is not checked. A resource fails only when used plus requested
        /// is strictly above its quota: with CPUCoresQuota 8 and CPUCoresUsed 6, cpuCores 3 fails
        /// (8 &lt; 9) and cpuCores 2 passes. Note that vmCount comes before storageGB in the
        /// parameters.
        /// </summary>
        public bool IsWithinLimits(int cpuCores, long memoryMB, int vmCount, long storageGB, out string errorMessage)
        {
            errorMessage = "";
            List<string> resourcesExceeded = new List<string>();

            if (CPUCoresQuota > 0 && CPUCoresQuota < (CPUCoresUsed + cpuCores))
            {
                resourcesExceeded.Add("CPU Cores");
            }
            if (MemoryMBQuota > 0 && MemoryMBQuota < (MemoryMBUsed + memoryMB))
            {
                resourcesExceeded.Add("Memory");
            }
            if (VMCountQuota > 0 && VMCountQuota < (VMCountUsed + vmCount))
            {
                resourcesExceeded.Add("VM Count");
            }
            if (StorageGBQuota > 0 && StorageGBQuota < (StorageGBUsed + storageGB))
            {
                resourcesExceeded.Add("Storage");
            }

            var isWithinLimits = resourcesExceeded.Count == 0;

            // Names are joined in fixed order; if CPU and memory are both over, the message reads
            // "Subscription Quota(s) 'CPU Cores, Memory' have exceeded.". When all pass,
            // errorMessage stays empty.
            if (!isWithinLimits)
            {
                var exceededResourcesString = String.Join(", ", resourcesExceeded);
                errorMessage = String.Format("Subscription Quota(s) '{0}' have exceeded.", exceededResourcesString);
            }

            return isWithinLimits;
        }
    }
}
