// Stands in for the managed-object views of VMware PowerCLI's .NET API (VMware.Vim.dll): data holders
// for the inventory entities and their properties, as read by the project's CAVimClient.
using System.Collections.Generic;

namespace VMware.Vim
{
    public class ManagedObjectReference
    {
        public string Type { get; set; }
        public string Value { get; set; }
        public override bool Equals(object obj) => obj is ManagedObjectReference m && m.Type == Type && m.Value == Value;
        public override int GetHashCode() => (Type + ":" + Value).GetHashCode();
        public override string ToString() => Type + "-" + Value;
    }

    public class ViewBase
    {
        public ManagedObjectReference MoRef { get; set; }
    }

    public class EntityViewBase : ViewBase
    {
        public string Name { get; set; }
        public ManagedObjectReference Parent { get; set; }
    }

    public class Folder : EntityViewBase { }

    public class Datacenter : EntityViewBase
    {
        public ManagedObjectReference VmFolder { get; set; }
        public ManagedObjectReference HostFolder { get; set; }
    }

    public class ClusterComputeResource : EntityViewBase { }
    public class ResourcePool : EntityViewBase { }
    public class StoragePod : Folder { }
    public class HostSystem : EntityViewBase { }

    public class Datastore : EntityViewBase
    {
        public DatastoreHostMount[] Host { get; set; } = new DatastoreHostMount[0];
        public DatastoreSummary Summary { get; set; } = new DatastoreSummary();
    }

    public class DatastoreHostMount
    {
        public ManagedObjectReference Key { get; set; }
        public HostMountInfo MountInfo { get; set; }
    }

    public class HostMountInfo
    {
        public string AccessMode { get; set; }
    }

    public class DatastoreSummary
    {
        public bool Accessible { get; set; } = true;
        public long Capacity { get; set; }
        public long FreeSpace { get; set; }
        public long? Uncommitted { get; set; }
    }

    public class Network : EntityViewBase { }

    public class DistributedVirtualPortgroup : Network
    {
        public DVPortgroupConfigInfo Config { get; set; } = new DVPortgroupConfigInfo();
    }

    public class DVPortgroupConfigInfo
    {
        public ManagedObjectReference DistributedVirtualSwitch { get; set; }
        public string ConfigVersion { get; set; }
        public int NumPorts { get; set; }
    }

    public class DistributedVirtualSwitch : EntityViewBase
    {
        public DVSConfigInfo Config { get; set; } = new DVSConfigInfo();
    }

    public class DVSConfigInfo
    {
        public ManagedObjectReference[] UplinkPortgroup { get; set; } = new ManagedObjectReference[0];
    }

    public class VirtualMachine : EntityViewBase
    {
        public ManagedObjectReference ResourcePool { get; set; }
        public ManagedObjectReference[] Datastore { get; set; } = new ManagedObjectReference[0];
        public VirtualMachineConfigInfo Config { get; set; } = new VirtualMachineConfigInfo();
        public VirtualMachineSummary Summary { get; set; } = new VirtualMachineSummary();
        public VirtualMachineRuntimeInfo Runtime { get; set; } = new VirtualMachineRuntimeInfo();
    }

    /// <summary>PowerState: poweredOff, poweredOn or suspended (the vim25 names).</summary>
    public class VirtualMachineRuntimeInfo
    {
        public string PowerState { get; set; } = "poweredOff";
    }

    public class VirtualMachineConfigInfo
    {
        public VirtualHardware Hardware { get; set; } = new VirtualHardware();
    }

    public class VirtualHardware
    {
        public int NumCPU { get; set; } = 1;
        public int MemoryMB { get; set; } = 1024;
        public VirtualDevice[] Device { get; set; } = new VirtualDevice[0];
    }

    public class VirtualDevice { }

    public class VirtualDisk : VirtualDevice
    {
        public long CapacityInKB { get; set; }
    }

    public class VirtualMachineSummary
    {
        public VirtualMachineConfigSummary Config { get; set; } = new VirtualMachineConfigSummary();
    }

    public class VirtualMachineConfigSummary
    {
        public bool Template { get; set; }
        public string GuestFullName { get; set; }
        public int? NumEthernetCards { get; set; }
    }

    public class ServiceContent
    {
        public ManagedObjectReference SearchIndex { get; set; }
    }
}
