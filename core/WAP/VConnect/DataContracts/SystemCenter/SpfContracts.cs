using System;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.SystemCenter
{
    /// <summary>
    /// An SPF VM cloud connection as listed to the portals (passwords are not returned).
    /// </summary>
    public class SpfVmCloudConnectionOut : PlatformConnectionImplBase
    {
        public string SpfServerUrl { get; set; }
        public string SpfUserName { get; set; }
        public string SpfDomain { get; set; }
        public string VmmStampId { get; set; }
        public string VmmStampName { get; set; }
        public string VmmStampUserName { get; set; }
        public string VmmCloudId { get; set; }
        public string VmmCloudName { get; set; }
        public string OperationTemplatesDirectory { get; set; }
        public List<SpfNetworkInfo> Networks { get; set; }

        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.SpfVmCloud; } set { } }

        public SpfVmCloudConnectionOut()
        {
        }

        public SpfVmCloudConnectionOut(IConnectionData data)
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }

        public SpfVmCloudConnectionOut(SpfVmCloudConnection data)
        {
            DataMapper.Map(data, this);
        }
    }

    /// <summary>
    /// An SPF tenant.
    /// </summary>
    public class SpfTenant
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// An SPF user role.
    /// </summary>
    public class SpfUserRole
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// How many VMs a subscription has on SPF and their CPU and memory totals.
    /// </summary>
    public class VMCountSummary
    {
        public int Count { get; set; }
        public int TotalCPUCount { get; set; }
        public int TotalMemoryMB { get; set; }
    }

    /// <summary>
    /// A virtual machine on an SPF VM cloud as the portals see it: identity, owner, cloud and
    /// stamp, sizing, guest OS, host and addresses.
    /// </summary>
    public class SpfVirtualMachine
    {
        public string UniqueId { get; set; }
        public string Name { get; set; }
        public string FullName { get; set; }
        public string Description { get; set; }
        public Guid? VMTemplateId { get; set; }
        public string TenantRoleName { get; set; }
        public string TenantUserName { get; set; }
        public Guid? OwnerRoleId { get; set; }
        public string OrganizationName { get; set; }
        public string Status { get; set; }
        public string ComputerName { get; set; }
        public string CloudName { get; set; }
        public string CloudId { get; set; }
        public string StampId { get; set; }
        public string SourcePath { get; set; }
        public int Memory { get; set; }
        public int MemoryAssignedMB { get; set; }
        public byte CPUCount { get; set; }
        public string OSType { get; set; }
        public string OperatingSystem { get; set; }
        public string GuestFullName { get; set; }
        public string GuestFamily { get; set; }
        public string VMHostName { get; set; }
        public string VMRuntimeHostName { get; set; }
        public string VMResourceGroup { get; set; }
        public string Location { get; set; }
        public bool IsHostAllowPowerOnOperations { get; set; }
        public bool IsShowRDPConnect { get; set; }
        public string IpAddress { get; set; }
        public List<VMRuntimeDeviceInfo> RuntimeDevices { get; set; }

        public SpfVirtualMachine()
        {
            RuntimeDevices = new List<VMRuntimeDeviceInfo>();
        }
    }

    /// <summary>
    /// An SPF job: its progress, state and, when it failed, the problem.
    /// </summary>
    public class SpfJob
    {
        public Guid ID { get; set; }
        public Guid StampId { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public bool IsCompleted { get; set; }
        public string Progress { get; set; }
        public int ProgressValue { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public SpfJobErrorInfo ErrorInfo { get; set; }
    }

    /// <summary>
    /// Why an SPF job failed and what to do about it.
    /// </summary>
    public class SpfJobErrorInfo
    {
        public string Problem { get; set; }
        public string RecommendedAction { get; set; }
    }

    /// <summary>
    /// A performance counter's history for a VM: the samples' times and values.
    /// </summary>
    public class SpfPerformanceData
    {
        public string PerformanceCounter { get; set; }
        public List<DateTime> TimeSamples { get; set; }
        public List<int> PerformanceHistory { get; set; }
    }
}
