// The VMM OData proxy's generated parts that this folder lacks (VMM.cs holds the entity-set queries,
// VMM.EdmModel.cs the model): the context's constructor and query fields, the VirtualMachines/UserRoles/PerformanceData sets,
// and the entity and complex types with the properties the SPF client reads and sets.
using System;
using System.Collections.ObjectModel;
using System.Data.Services.Client;
using System.Data.Services.Common;

namespace SelbeLix.WAP.SpfClient.SpfService
{
    public partial class VMM
    {
        /// <summary>
        /// Each query field stays null until its property is first read, then keeps that
        /// DataServiceQuery for every later read.
        /// </summary>
        private DataServiceQuery<VirtualMachine> _VirtualMachines;
        private DataServiceQuery<UserRole> _UserRoles;
        private DataServiceQuery<PerformanceData> _PerformanceData;
        private DataServiceQuery<VolumeSignatureCatalog> _VolumeSignatureCatalog;
        private DataServiceQuery<VMTemplate> _VMTemplates;
        private DataServiceQuery<VirtualNetworkAdapter> _VirtualNetworkAdapters;
        private DataServiceQuery<VirtualSCSIAdapter> _VirtualSCSIAdapters;
        private DataServiceQuery<ISO> _ISOs;
        private DataServiceQuery<LogicalNetwork> _LogicalNetworks;
        private DataServiceQuery<Job> _Jobs;
        private DataServiceQuery<CapabilityProfile> _CapabilityProfiles;
        private DataServiceQuery<Cloud> _Clouds;
        private DataServiceQuery<KPSMetaData> _KPSMetaData;
        private DataServiceQuery<VirtualDiskDrive> _VirtualDiskDrives;
        private DataServiceQuery<VMCheckPoint> _VMCheckPoints;
        private DataServiceQuery<ServiceTemplate> _ServiceTemplates;
        private DataServiceQuery<Service> _Services;
        private DataServiceQuery<VMShieldingData> _VMShieldingData;
        private DataServiceQuery<ComputerTierTemplate> _ComputerTierTemplates;
        private DataServiceQuery<ComputerTier> _ComputerTiers;
        private DataServiceQuery<LibraryShare> _LibraryShares;
        private DataServiceQuery<ApplicationHost> _ApplicationHosts;
        private DataServiceQuery<ApplicationHostTemplate> _ApplicationHostTemplates;
        private DataServiceQuery<VMNetwork> _VMNetworks;
        private DataServiceQuery<QuotaAndUsageComponent> _QuotaAndUsageComponents;
        private DataServiceQuery<StaticIPAddressPool> _StaticIPAddressPools;
        private DataServiceQuery<VMSubnet> _VMSubnets;
        private DataServiceQuery<HardwareProfile> _HardwareProfiles;
        private DataServiceQuery<RunAsAccount> _RunAsAccounts;
        private DataServiceQuery<BasicStatistics> _BasicStatistics;
        private DataServiceQuery<CloudCapacity> _CloudCapacities;
        private DataServiceQuery<VMNetworkGateway> _VMNetworkGateways;
        private DataServiceQuery<VPNConnection> _VPNConnections;
        private DataServiceQuery<NATConnection> _NATConnections;
        private DataServiceQuery<NATRule> _NATRules;
        private DataServiceQuery<BGPPeer> _BGPPeers;
        private DataServiceQuery<VPNNetworkRoute> _VPNNetworkRoutes;
        private DataServiceQuery<VMRoleSizeProfile> _VMRoleSizeProfiles;
        /// <summary>
        /// These six fields use the MicrosoftCompute types, written with their full namespace.
        /// </summary>
        private DataServiceQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.CloudService> _CloudServices;
        private DataServiceQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.CloudResource> _CloudResource;
        private DataServiceQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VMRole> _VMRole;
        private DataServiceQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VM> _VM;
        private DataServiceQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VMRoleVMDisk> _VMRoleVMDisk;
        private DataServiceQuery<SelbeLix.WAP.SpfClient.SpfService.MicrosoftCompute.VMRoleVMNic> _VMRoleVMNic;

        /// <summary>
        /// Passes the service root to DataServiceContext and caps the OData protocol at V3 for
        /// every request made through this context. A new context tracks no entities.
        /// </summary>
        public VMM(Uri serviceRoot) : base(serviceRoot, DataServiceProtocolVersion.V3)
        {
        }

        /// <summary>
        /// The set name passed to CreateQuery becomes the path segment under the service root, so
        /// this query targets .../VirtualMachines. A wrong name only shows up as an error when the
        /// query is enumerated, because no request is sent before then.
        /// </summary>
        public DataServiceQuery<VirtualMachine> VirtualMachines
        {
            // The ?? with assignment builds the query once and returns the cached instance
            // afterwards. LINQ operators applied to it produce new query objects and leave the
            // cached one unchanged.
            get { return _VirtualMachines ?? (_VirtualMachines = base.CreateQuery<VirtualMachine>("VirtualMachines")); }
        }

        public DataServiceQuery<UserRole> UserRoles
        {
            // Same lazy pattern for the UserRoles set.
            get { return _UserRoles ?? (_UserRoles = base.CreateQuery<UserRole>("UserRoles")); }
        }

        public DataServiceQuery<PerformanceData> PerformanceData
        {
            // Same pattern for PerformanceData; the property name equals the set name.
            get { return _PerformanceData ?? (_PerformanceData = base.CreateQuery<PerformanceData>("PerformanceData")); }
        }

        public void AddToVirtualMachines(VirtualMachine virtualMachine)
        {
            // AddObject only marks the machine as Added under the VirtualMachines set in this
            // context. Nothing is sent until SaveChanges, which posts it.
            base.AddObject("VirtualMachines", virtualMachine);
        }
    }

    public class ApplicationHost
    {
    }

    public class ApplicationHostTemplate
    {
    }

    public class BGPPeer
    {
    }

    public class BasicStatistics
    {
    }

    public class CapabilityProfile
    {
    }

    /// <summary>
    /// Both ID and StampId are required Guids.
    /// </summary>
    public class Cloud
    {
        public Guid ID { get; set; }
        /// <summary>
        /// LogicalNetworks starts as an empty collection, so a cloud read without that navigation
        /// enumerates to zero items instead of failing on null.
        /// </summary>
        public ObservableCollection<LogicalNetwork> LogicalNetworks { get; set; } = new ObservableCollection<LogicalNetwork>();
        public Guid StampId { get; set; }
        public string Name { get; set; }
    }

    public class CloudCapacity
    {
    }

    public class ComputerTier
    {
    }

    public class ComputerTierTemplate
    {
    }

    /// <summary>
    /// Problem and RecommendedAction are plain text; Job.ErrorInfo is where this type is held.
    /// </summary>
    public class ErrorInfo
    {
        public string Problem { get; set; }
        public string RecommendedAction { get; set; }
    }

    public class HardwareProfile
    {
    }

    public class ISO
    {
    }

    /// <summary>
    /// Job's required identity is ID together with StampId; the rest describes progress and
    /// outcome.
    /// </summary>
    public class Job
    {
        public ErrorInfo ErrorInfo { get; set; }
        public Guid StampId { get; set; }
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// IsCompleted, ProgressValue, StartTime and EndTime are nullable, so the service can leave
        /// them empty. A null IsCompleted is neither true nor false, so any check has to treat it
        /// apart from false.
        /// </summary>
        public bool? IsCompleted { get; set; }
        /// <summary>
        /// Progress is text and ProgressValue an int?, two forms of the same progress kept side by
        /// side.
        /// </summary>
        public string Progress { get; set; }
        public int? ProgressValue { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
    }

    public class KPSMetaData
    {
    }

    public class LibraryShare
    {
    }

    /// <summary>
    /// Cloud.LogicalNetworks holds these, with ID, Name and Description.
    /// </summary>
    public class LogicalNetwork
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class NATConnection
    {
    }

    public class NATRule
    {
    }

    /// <summary>
    /// Holds only a network name; VirtualMachine.NewVirtualNetworkAdapterInput keeps one of these
    /// per adapter.
    /// </summary>
    public class NewVMVirtualNetworkAdapterInput
    {
        public string VMNetworkName { get; set; }
    }

    /// <summary>
    /// Inside this namespace the name OperatingSystem means this class, not System.OperatingSystem,
    /// because types of the enclosing namespace take precedence over those imported by using
    /// System.
    /// </summary>
    public class OperatingSystem
    {
        public string OSType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Architecture { get; set; }
        public string Edition { get; set; }
        public string ProductType { get; set; }
        public string Version { get; set; }
    }

    /// <summary>
    /// StampId and VMId are required Guids; TimeFrame and PerformanceCounter are free text.
    /// </summary>
    public class PerformanceData
    {
        public Guid StampId { get; set; }
        public Guid VMId { get; set; }
        public string TimeFrame { get; set; }
        /// <summary>
        /// TimeSamples (DateTime) and PerformanceHistory (int) are separate collections that both
        /// start empty. Nothing here ties their lengths together.
        /// </summary>
        public ObservableCollection<DateTime> TimeSamples { get; set; } = new ObservableCollection<DateTime>();
        public ObservableCollection<int> PerformanceHistory { get; set; } = new ObservableCollection<int>();
        public string PerformanceCounter { get; set; }
    }

    public class QuotaAndUsageComponent
    {
    }

    public class RunAsAccount
    {
    }

    public class Service
    {
    }

    public class ServiceTemplate
    {
    }

    /// <summary>
    /// RoleID is nullable. This type fills Owner and GrantedToList on VMs, VM networks and
    /// templates.
    /// </summary>
    public class UserAndRole
    {
        public Guid? RoleID { get; set; }
        public string RoleName { get; set; }
        public string UserName { get; set; }
    }

    /// <summary>
    /// Every collection starts empty, so a role can be filled with Add straight away. Permission
    /// holds plain strings, while PermissionInput holds UserRolePermission entries that pair
    /// strings with a stamp.
    /// </summary>
    public class UserRole
    {
        public Guid ID { get; set; }
        public string Name { get; set; }
        public ObservableCollection<UserRoleResource> AddResource { get; set; } = new ObservableCollection<UserRoleResource>();
        public ObservableCollection<UserRoleScope> Quotas { get; set; } = new ObservableCollection<UserRoleScope>();
        public ObservableCollection<UserRoleScope> AddScope { get; set; } = new ObservableCollection<UserRoleScope>();
        public ObservableCollection<VMNetworkQuota> VMNetworkQuota { get; set; } = new ObservableCollection<VMNetworkQuota>();
        public ObservableCollection<string> Permission { get; set; } = new ObservableCollection<string>();
        public string Description { get; set; }
        public ObservableCollection<UserRolePermission> PermissionInput { get; set; } = new ObservableCollection<UserRolePermission>();
    }

    /// <summary>
    /// A list of permission strings for one stamp; StampId is nullable.
    /// </summary>
    public class UserRolePermission
    {
        public ObservableCollection<string> Permission { get; set; } = new ObservableCollection<string>();
        public Guid? StampId { get; set; }
    }

    /// <summary>
    /// A resource id, its stamp and a type text, all optional.
    /// </summary>
    public class UserRoleResource
    {
        public Guid? Resource { get; set; }
        public Guid? StampId { get; set; }
        public string ResourceType { get; set; }
    }

    /// <summary>
    /// A scope id with its type text and stamp. UserRole uses this type for both Quotas and
    /// AddScope.
    /// </summary>
    public class UserRoleScope
    {
        public Guid? Scope { get; set; }
        public string ScopeType { get; set; }
        public Guid? StampId { get; set; }
    }

    public class VMCheckPoint
    {
    }

    /// <summary>
    /// StampId and ID are required. LogicalNetworkId is a Guid? and LogicalNetworkName text, both
    /// on the same row.
    /// </summary>
    public class VMNetwork
    {
        public Guid StampId { get; set; }
        public string Name { get; set; }
        public Guid ID { get; set; }
        public UserAndRole Owner { get; set; }
        /// <summary>
        /// Enabled is bool?, so a value that was never read is null rather than false.
        /// </summary>
        public bool? Enabled { get; set; }
        public string Description { get; set; }
        public Guid? LogicalNetworkId { get; set; }
        public ObservableCollection<UserAndRole> GrantedToList { get; set; } = new ObservableCollection<UserAndRole>();
        public string LogicalNetworkName { get; set; }
    }

    public class VMNetworkGateway
    {
    }

    /// <summary>
    /// A per-stamp VPN connection limit, with both values nullable; UserRole.VMNetworkQuota holds
    /// these.
    /// </summary>
    public class VMNetworkQuota
    {
        public Guid? StampId { get; set; }
        public int? VPNConnectionMaximum { get; set; }
    }

    public class VMRoleSizeProfile
    {
    }

    public class VMShieldingData
    {
    }

    /// <summary>
    /// StampId is required while CloudID is nullable. GrantedToList, VirtualHardDisks and
    /// VirtualNetworkAdapters start as empty collections.
    /// </summary>
    public class VMTemplate
    {
        public ObservableCollection<UserAndRole> GrantedToList { get; set; } = new ObservableCollection<UserAndRole>();
        public Guid ID { get; set; }
        public Guid StampId { get; set; }
        public Guid? CloudID { get; set; }
        public string Accessibility { get; set; }
        public bool? Enabled { get; set; }
        public bool? IsCustomizable { get; set; }
        public bool? IsTemporaryTemplate { get; set; }
        public string OSType { get; set; }
        public string Admin { get; set; }
        public string Description { get; set; }
        public ObservableCollection<VirtualHardDisk> VirtualHardDisks { get; set; } = new ObservableCollection<VirtualHardDisk>();
        public string Name { get; set; }
        public int? Generation { get; set; }
        /// <summary>
        /// Memory is int? with no unit given here.
        /// </summary>
        public int? Memory { get; set; }
        /// <summary>
        /// CPUCount is byte?, so no value above 255 can be held.
        /// </summary>
        public byte? CPUCount { get; set; }
        public OperatingSystem OperatingSystemInstance { get; set; }
        public ObservableCollection<VirtualNetworkAdapter> VirtualNetworkAdapters { get; set; } = new ObservableCollection<VirtualNetworkAdapter>();
    }

    public class VPNConnection
    {
    }

    public class VPNNetworkRoute
    {
    }

    /// <summary>
    /// ISOId is nullable and ISOLinked is a separate flag; Size is long?.
    /// </summary>
    public class VirtualDVDDrive
    {
        public bool? ISOLinked { get; set; }
        public Guid? ISOId { get; set; }
        public long? Size { get; set; }
    }

    /// <summary>
    /// VMId is nullable. Size is long?, so sizes beyond the int range fit.
    /// </summary>
    public class VirtualDiskDrive
    {
        public Guid? VMId { get; set; }
        public long? Size { get; set; }
        public VirtualHardDisk VirtualHardDisk { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Here OperatingSystem is a string, while VMTemplate and VirtualMachine carry an
    /// OperatingSystem object in OperatingSystemInstance.
    /// </summary>
    public class VirtualHardDisk
    {
        public long? MaximumSize { get; set; }
        public string Name { get; set; }
        public string OperatingSystem { get; set; }
    }

    /// <summary>
    /// One type carries input-style properties such as VMTemplateId, ComputerName, StartVM and
    /// NewVirtualNetworkAdapterInput alongside status properties such as Status, MemoryAssignedMB
    /// and VMHostName. Nullable value types let any of them stay unset, and every collection starts
    /// empty.
    /// </summary>
    public class VirtualMachine
    {
        public UserAndRole Owner { get; set; }
        public string Name { get; set; }
        public Guid ID { get; set; }
        public string Status { get; set; }
        public string StatusString { get; set; }
        public Cloud Cloud { get; set; }
        /// <summary>
        /// byte?, so at most 255.
        /// </summary>
        public byte? CPUCount { get; set; }
        /// <summary>
        /// Dynamic memory is described by a flag and int? minimum and maximum values next to
        /// Memory.
        /// </summary>
        public bool? DynamicMemoryEnabled { get; set; }
        public int? DynamicMemoryMaximumMB { get; set; }
        public int? DynamicMemoryMinimumMB { get; set; }
        public int? Memory { get; set; }
        public Guid StampId { get; set; }
        public ObservableCollection<VirtualHardDisk> VirtualHardDisks { get; set; } = new ObservableCollection<VirtualHardDisk>();
        public ObservableCollection<VirtualDVDDrive> VirtualDVDDrives { get; set; } = new ObservableCollection<VirtualDVDDrive>();
        /// <summary>
        /// CloudId is a nullable Guid beside the Cloud object; either can be set without the other.
        /// </summary>
        public Guid? CloudId { get; set; }
        public Guid? VMTemplateId { get; set; }
        public string LocalAdminUserName { get; set; }
        public string LocalAdminPassword { get; set; }
        public bool? StartVM { get; set; }
        public string ComputerName { get; set; }
        public ObservableCollection<NewVMVirtualNetworkAdapterInput> NewVirtualNetworkAdapterInput { get; set; } = new ObservableCollection<NewVMVirtualNetworkAdapterInput>();
        public string ProductKey { get; set; }
        public string LinuxAdministratorSSHKeyString { get; set; }
        public string Tag { get; set; }
        public string Description { get; set; }
        public string Operation { get; set; }
        /// <summary>
        /// Dismiss and Retry are nullable flags next to the free-text Operation.
        /// </summary>
        public bool? Dismiss { get; set; }
        public bool? Retry { get; set; }
        public string FullName { get; set; }
        public string UserName { get; set; }
        public string Path { get; set; }
        public int? MemoryAssignedMB { get; set; }
        public OperatingSystem OperatingSystemInstance { get; set; }
        /// <summary>
        /// Both OperatingSystem (string) and OperatingSystemInstance (object) exist on this type.
        /// </summary>
        public string OperatingSystem { get; set; }
        public string VMHostName { get; set; }
        public string VMResourceGroup { get; set; }
        public bool? CanVMConnect { get; set; }
        public string Location { get; set; }
        public string OrganizationName { get; set; }
        public ObservableCollection<VirtualNetworkAdapter> VirtualNetworkAdapters { get; set; } = new ObservableCollection<VirtualNetworkAdapter>();
        public ObservableCollection<VirtualDiskDrive> VirtualDiskDrives { get; set; } = new ObservableCollection<VirtualDiskDrive>();
        public ObservableCollection<UserAndRole> GrantedToList { get; set; } = new ObservableCollection<UserAndRole>();
        public string CapabilityProfile { get; set; }
        /// <summary>
        /// A DataServiceStreamLink holds the links of a named stream, not inline data; the content
        /// is fetched with a separate request.
        /// </summary>
        public DataServiceStreamLink VMConnection { get; set; }
    }

    /// <summary>
    /// StampId and ID are required; VMNetworkId, VMSubnetId and VMId are optional.
    /// </summary>
    public class VirtualNetworkAdapter
    {
        public Guid StampId { get; set; }
        /// <summary>
        /// IPv4Addresses starts empty, so an adapter without addresses enumerates to nothing.
        /// </summary>
        public ObservableCollection<string> IPv4Addresses { get; set; } = new ObservableCollection<string>();
        public string MACAddress { get; set; }
        public string VMNetworkName { get; set; }
        public Guid? VMNetworkId { get; set; }
        public Guid? VMSubnetId { get; set; }
        public Guid? VMId { get; set; }
        public Guid ID { get; set; }
        public string VirtualNetworkAdapterType { get; set; }
    }

    public class VirtualSCSIAdapter
    {
    }

    public class VolumeSignatureCatalog
    {
    }
}
