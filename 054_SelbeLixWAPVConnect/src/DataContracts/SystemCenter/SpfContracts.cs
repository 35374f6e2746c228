using System;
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
}
