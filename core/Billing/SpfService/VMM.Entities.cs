// The VMM OData proxy's generated parts that this folder lacks: the context's constructor and the
// VirtualMachines/VMNetworks queries, and the entity and complex types (VMM.EdmModel.cs carries their
// model), with the properties the billing code reads.
using System;
using System.Collections.ObjectModel;

namespace SelbeLix.Billing.SpfService
{
    public partial class VMM
    {
        /// <summary>
        /// Each query is created on the first read of its property and cached in this field. Every
        /// later read returns the same DataServiceQuery instance instead of calling CreateQuery
        /// again.
        /// </summary>
        private global::System.Data.Services.Client.DataServiceQuery<VirtualMachine> _VirtualMachines;
        private global::System.Data.Services.Client.DataServiceQuery<VMNetwork> _VMNetworks;

        /// <summary>
        /// Passes the service root and protocol version V3 to the base constructor. The entity set
        /// names used by the query properties below are resolved against this root.
        /// </summary>
        public VMM(Uri serviceRoot) : base(serviceRoot, global::System.Data.Services.Common.DataServiceProtocolVersion.V3)
        {
        }

        public global::System.Data.Services.Client.DataServiceQuery<VirtualMachine> VirtualMachines
        {
            // The string passed to CreateQuery is the entity set name in the service's URL. It
            // must match the service exactly, or queries address a set that does not exist.
            get { return _VirtualMachines ?? (_VirtualMachines = base.CreateQuery<VirtualMachine>("VirtualMachines")); }
        }

        public global::System.Data.Services.Client.DataServiceQuery<VMNetwork> VMNetworks
        {
            get { return _VMNetworks ?? (_VMNetworks = base.CreateQuery<VMNetwork>("VMNetworks")); }
        }
    }

    /// <summary>
    /// An owner or grantee entry: the user and role names, with a role id that may be null.
    /// </summary>
    public class UserAndRole
    {
        public string UserName { get; set; }
        public string RoleName { get; set; }
        public Guid? RoleID { get; set; }
    }

    public class VirtualMachine
    {
        public Guid ID { get; set; }
        public Guid StampId { get; set; }
        public UserAndRole Owner { get; set; }
        /// <summary>
        /// Starts as an empty collection, so code that loops over the adapters of a new instance
        /// needs no null check unless the property is replaced with null.
        /// </summary>
        public Collection<VirtualNetworkAdapter> VirtualNetworkAdapters { get; set; } = new Collection<VirtualNetworkAdapter>();
    }

    public class VirtualNetworkAdapter
    {
        public Guid ID { get; set; }
        public Guid StampId { get; set; }
        /// <summary>
        /// VMNetworkId and VMNetworkName tie an adapter to a VMNetwork's ID and Name. Both may be
        /// null, for an adapter that is not connected to any network.
        /// </summary>
        public Guid? VMNetworkId { get; set; }
        public string VMNetworkName { get; set; }
    }

    public class VMNetwork
    {
        public Guid ID { get; set; }
        public Guid StampId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool? Enabled { get; set; }
        public UserAndRole Owner { get; set; }
        /// <summary>
        /// GrantedToList starts empty, like the adapter list, and holds the users and roles the
        /// network is granted to, in addition to its Owner.
        /// </summary>
        public Collection<UserAndRole> GrantedToList { get; set; } = new Collection<UserAndRole>();
        public string LogicalNetworkName { get; set; }
        public Guid? LogicalNetworkId { get; set; }
    }

    /// <summary>
    /// These empty classes only give names to the service's other entity and complex types. They
    /// declare no properties, so no data can be read through them.
    /// </summary>
    public class LogicalNetwork { }
    public class Job { }
    public class CapabilityProfile { }
    public class Cloud { }
    public class VirtualDiskDrive { }
    public class VMCheckPoint { }
    public class ServiceTemplate { }
    public class Service { }
    public class ComputerTierTemplate { }
    public class ComputerTier { }
    public class LibraryShare { }
    public class ApplicationHost { }
    public class ApplicationHostTemplate { }
    public class QuotaAndUsageComponent { }
    public class StaticIPAddressPool { }
    public class VMSubnet { }
    public class HardwareProfile { }
    public class RunAsAccount { }
    public class BasicStatistics { }
    public class CloudCapacity { }
    public class VMNetworkGateway { }
    public class VPNConnection { }
    public class NATConnection { }
    public class NATRule { }
    public class BGPPeer { }
    public class VPNNetworkRoute { }
    public class VMRoleSizeProfile { }
}

namespace SelbeLix.Billing.SpfService.MicrosoftCompute
{
    /// <summary>
    /// The same empty placeholders for the MicrosoftCompute types, kept in their own namespace so
    /// their names do not clash with the types above.
    /// </summary>
    public class CloudService { }
    public class CloudResource { }
    public class VMRole { }
    public class VM { }
    public class VMRoleVMDisk { }
    public class VMRoleVMNic { }
}
