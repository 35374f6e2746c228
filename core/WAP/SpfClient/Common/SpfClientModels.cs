using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.SpfClient.Common
{
    /// <summary>
    /// What an SPF VM operation submitted: the VMM job, the subscription and the machine.
    /// </summary>
    public class SpfVmOperationResponse
    {
        public Guid JobId { get; set; }
        public Guid SubscriptionId { get; set; }
        public Guid VirtualMachineId { get; set; }
        public SpfVmBase VirtualMachine { get; set; }
    }

    /// <summary>
    /// What an SPF VM network operation submitted: the VMM job, the subscription and the network.
    /// </summary>
    public class SpfVMNetworkOperationResponse
    {
        public Guid JobId { get; set; }
        public Guid SubscriptionId { get; set; }
        public Guid VMNetworkId { get; set; }
        public string LogicalNetworkName { get; set; }
    }

    /// <summary>
    /// A VMM VM network (or logical network) with its subnets.
    /// </summary>
    public class SpfNetworkModel : SelbeLix.WAP.VConnect.Public.Contracts.Provider.IResourceInfo
    {
        public Guid Id { get; set; }
        public string NetworkGuid { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string LogicalNetworkName { get; set; }
        public string LogicalNetworkId { get; set; }
        public string CreatedOrUpdatedBy { get; set; }
        public string Owner { get; set; }
        public string UserRole { get; set; }
        public List<SpfSubnetModel> SpfSubnets { get; set; } = new List<SpfSubnetModel>();
    }

    /// <summary>
    /// A subnet of a VM network and its static IP pool.
    /// </summary>
    public class SpfSubnetModel
    {
        public Guid SubnetId { get; set; }
        public string SubnetName { get; set; }
        public string SubnetMask { get; set; }
        public string StartingIP { get; set; }
        public int NumIps { get; set; }
        /// <summary>The subnet's address range (VMM's Subnet, e.g. 10.0.0.0/24).</summary>
        public string Address { get; set; }
    }

    /// <summary>
    /// The input of a VM created from a VMM template for a tenant.
    /// </summary>
    public class SpfCreateVmFromTemplateInput
    {
        public Guid SubscriptionId { get; set; }
        public string UserName { get; set; }
        public string OsType { get; set; }
        public List<string> Networks { get; set; }
        public Guid StampId { get; set; }
        public Guid CloudId { get; set; }
        public Guid TemplateId { get; set; }
        public string ComputerName { get; set; }
        public string VmName { get; set; }
        public string AdminAccount { get; set; }
        public string Password { get; set; }
        public string ProductKey { get; set; }
        public string SshKey { get; set; }
        public byte? CPUCount { get; set; }
        public int? MemoryMb { get; set; }
        public bool IsSkipOwnerAssignment { get; set; }
    }

    /// <summary>
    /// A VMM stamp and its clouds.
    /// </summary>
    public class SpfVmCloudStamp
    {
        public string StampId { get; set; }
        public string StampName { get; set; }
        public List<SpfVmCloudVmmCloud> VmmClouds { get; set; } = new List<SpfVmCloudVmmCloud>();
    }

    public class SpfVmCloudVmmCloud
    {
        public string CloudId { get; set; }
        public string CloudName { get; set; }
    }

    /// <summary>
    /// A VMM VM template offered on a cloud, with its guest OS and network adapters.
    /// </summary>
    public class SpfVmCloudVmTemplate
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        public string OsType { get; set; }
        public string AdminAccount { get; set; }
        public int DisksCount { get; set; }
        public int? Generation { get; set; }
        public int? MemoryMb { get; set; }
        public byte? ProcessorsCount { get; set; }
        public SpfVmTemplateOperatingSystem OperatingSystem { get; set; }
        public List<SpfVmTemplateNetwork> Networks { get; set; } = new List<SpfVmTemplateNetwork>();
    }

    public class SpfVmTemplateOperatingSystem
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string OsType { get; set; }
        public string Architecture { get; set; }
        public string Edition { get; set; }
        public bool IsWindowsServer { get; set; }
        public string ProductType { get; set; }
        public string Version { get; set; }
    }

    public class SpfVmTemplateNetwork
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public Guid? VirtualNetworkId { get; set; }
    }
}

namespace SelbeLix.WAP.SpfClient.Common
{
    /// <summary>
    /// The root of a user role's cloud quota XML (CASpfBaseClient.GetClouds reads it).
    /// </summary>
    public class Clouds
    {
    }
}

namespace SelbeLix.WAP.SpfClient.Common
{
    /// <summary>
    /// The VMM operations the SPF client sets on a VirtualMachine's Operation property.
    /// </summary>
    public enum SpfVMCommand
    {
        Start,
        Stop,
        Shutdown,
        Suspend,
        Resume,
        Reset
    }
}
