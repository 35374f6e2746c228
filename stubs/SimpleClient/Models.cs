// Stands in for the data objects of the SimpleClient vSphere client library: VM, host, licence,
// datastore and resource-pool data as the project reads them.
using System;
using System.Collections.Generic;
using Vim25Api;

namespace SimpleClient
{
    public class VMInfo
    {
        public string VMName { get; set; }
        public string VMId { get; set; }
        public string UniqueId { get; set; }
        public string VmMor { get; set; }
        public string ComputerName { get; set; }
        public string GuestFullName { get; set; }
        public string GuestFamily { get; set; }
        public string GuestGuestState { get; set; }
        public bool GuestOperationsReady { get; set; }
        public string IpAddress { get; set; }
        public string VMPathName { get; set; }
        public string HostName { get; set; }
        public string ParentFolderName { get; set; }
        public string ParentResourcePoolName { get; set; }
        public string ParentResourcePoolId { get; set; }
        public int ConfigNumCpu { get; set; }
        public long ConfigMemoryMB { get; set; }
        public int NumDisks { get; set; }
        public long StorageBytes { get; set; }
        public long QuickStatUsedPrivateMemoryMB { get; set; }
        public long QuickStatUptimeSeconds { get; set; }
        public VirtualMachinePowerState RuntimePowerState { get; set; }
        public VirtualMachineToolsStatus ToolsStatus { get; set; }
        public DateTime LastUpdatedTime { get; set; } = DateTime.UtcNow;
        public bool IsTemplate { get; set; }
        /// <summary>The VM's devices: name (Key) and type (Value, also Type), a disk's capacity and device.</summary>
        public List<RuntimeDevice> RuntimeDevices { get; set; } = new List<RuntimeDevice>();
        public Dictionary<string, string> CustomProperties { get; set; } = new Dictionary<string, string>();
    }

    public class RuntimeDevice
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Type => Value;
        public long CapacityVirtualDiskBytes { get; set; }
        public VMware.Vim.VirtualDisk Disk { get; set; }
    }

    public class DataStoreSummaryInfo
    {
        public int ConnectionId { get; set; }
        public string ConnectionName { get; set; }
        public string Name { get; set; }
        public bool IsConfigured { get; set; }
        public long FreespaceBytes { get; set; }
    }

    public class LicenseInfo
    {
        public string Name { get; set; }
        public string EditionKey { get; set; }
        public string ProductName { get; set; }
        public string ProductVersion { get; set; }
        public string FileVersion { get; set; }
        public string CostUnit { get; set; }
        public string HostServerUrl { get; set; }
        public string Evaluation { get; set; }
        public bool IsValidLicenseKeySet { get; set; }
        public DateTime ExpirationDate { get; set; }
        public int Total { get; set; }
        public int Used { get; set; }
    }

    public class ResourcePoolData
    {
        public int AvailableCPUMHz { get; set; }
        public long AvailableMemoryMB { get; set; }
    }

    public class ResourcePoolAllocation
    {
        public bool WasAllocated { get; set; }
        public int CPUMHz { get; set; }
        public long MemoryMB { get; set; }
    }
}

namespace SimpleClient.Info
{
    public class HostInfo
    {
        public string Name { get; set; }
        public HostCpuInfo CpuInfo { get; set; } = new HostCpuInfo();
        public HostMemoryInfo MemoryInfo { get; set; } = new HostMemoryInfo();
        public int NumCpuPackages { get; set; }
        public long? AvailableDataStoreSpaceMB { get; set; }
    }

    public class HostCpuInfo
    {
        public int MaxCpus { get; set; }
        public int NoOfCores { get; set; }
        public int MaxCPUMHz { get; set; }
    }

    public class HostMemoryInfo
    {
        public long MemorySize { get; set; }
    }
}
