namespace SelbeLix.WAP.Common.VConnect
{
    /// <summary>
    /// Names shared by the vConnect API and its extensions.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Licensed product features checked before the data-protection and file-storage calls.
        /// </summary>
        public static class Features
        {
            public const string DataProtectionManager = "DataProtectionManager";
            public const string FileStorageManager = "FileStorageManager";
        }

        /// <summary>
        /// Custom property keys a VM configuration is stored under.
        /// </summary>
        public static class GenericProperties
        {
            public const string VMPathName = "VMPathName";
        }

        /// <summary>
        /// VM performance metrics: the vCenter performance counters read, and the names and units
        /// of the metric sets returned (the idle-VM task reads the "CPU Percentage" set).
        /// </summary>
        public static class Metrics
        {
            public const string VCenterCpuMetric = "cpu.usage.average";
            public const string VCenterMemoryMetric = "mem.usage.average";
            public const string PercentageCpuName = "CPU Percentage";
            public const string PercentageCpuDisplayName = "Percent";
            public const string AvailableMemBytesName = "Available Memory Bytes";
            public const string AvailableMemoryBytesDisplayName = "Bytes";
            public const string SpfCpuMetric = "CPUUsage";
            public const string SpfMemoryMetric = "MemoryUsage";
            public const string SpfNetworkMetric = "NetworkIORead";
            public const string NetworkInName = "Network In";
            public const string NetworkInput = "Bytes";
        }

        /// <summary>
        /// Names of the configuration values a discovered (managed) VM is recorded with.
        /// </summary>
        public static class ManagedVirtualMachineDetailKeys
        {
            public const string CpuCores = "CpuCores";
            public const string MemoryMB = "MemoryMB";
            public const string DiskSizeMB = "DiskSizeMB";
            public const string AllocatedDiskMB = "AllocatedDiskMB";
            public const string DiskInfos = "DiskInfos";
        }

        // The VM config a workflow's "create VM in resource group" makes, and the template
        // parameters that name and describe it (issue 19).
        public const string SelbeLixVmConfigName = "SelbeLixVmConfig";
        public const string VmConfigName = "VmConfigName";
        public const string SelbeLixVmConfigMetadataKeyName = "SelbeLixVmConfigMetadata";
    }
}
