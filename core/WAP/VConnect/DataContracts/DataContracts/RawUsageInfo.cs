/*
 * Record of one raw usage sample for a VM configuration, implementing IRawUsageData. It holds
 * allocated and consumed CPU and memory, disk size and the usage period.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.DataContracts.DataContracts
{
    public class RawUsageInfo : IRawUsageData
    {
        public long Id { get; set; }
        public int VMConfigId { get; set; }
        public int AllocatedCPUCores { get; set; }
        public long AllocatedMemoryMB { get; set; }
        public int ComputeCores { get; set; }
        public string ComputeInstanceName { get; set; }
        public long ConsumerMemoryMB { get; set; }
        public long DiskSizeMB { get; set; }
        /// <summary>
        /// UsageEndTime is nullable while UsageStartTime is not, so a sample can have a start
        /// without an end.
        /// </summary>
        public DateTime? UsageEndTime { get; set; }
        public DateTime UsageStartTime { get; set; }
    }
}
