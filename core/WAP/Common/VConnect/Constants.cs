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

        /// <summary>The deployment requests' licensed feature, and the subjects of the mails their approvers get.</summary>
        public const string RESOURCE_MANAGEMENT = VConnectConstants.RequestManagementServiceFeature;
        public const string DEPLOYMENTREQUEST_UPDATE_NOTIFICATION_SUBJECT = "Deployment request updated";
        public const string DEPLOYMENTREQUEST_CLOSED_NOTIFICATION_SUBJECT = "Deployment request closed";

        // The VM config a workflow's "create VM in resource group" makes, and the template
        // parameters that name and describe it.
        public const string SelbeLixVmConfigName = "SelbeLixVmConfig";
        public const string VmConfigName = "VmConfigName";
        public const string SelbeLixVmConfigMetadataKeyName = "SelbeLixVmConfigMetadata";
    }
}
