// Stands in for the SimpleClient vSphere client library (SimpleClient.VSphereClient / SimpleClient.SimpleClient):
// VM, snapshot, power, resource-pool, datastore and host calls against the vCenter named by the connection.
// No network: the calls sign in through the VMware.Vim stand-in and read or change that server's
// in-memory inventory, which starts empty.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using SimpleClient.Info;
using SimpleClient.Providers;
using VMware.Vim;
using Vim25Api;
using MoRef = VMware.Vim.ManagedObjectReference;

namespace SimpleClient
{
    /// <summary>A VM's power state (on its inventory entry) and snapshot tree, kept beside the entry.</summary>
    internal class VmState
    {
        static readonly ConditionalWeakTable<VirtualMachine, VmState> states = new ConditionalWeakTable<VirtualMachine, VmState>();
        public static VmState Of(VirtualMachine vm) => states.GetValue(vm, v => new VmState { vm = v });

        VirtualMachine vm;
        /// <summary>Kept on the inventory entry, which the server's HTTP face also reads and changes.</summary>
        public VirtualMachinePowerState PowerState
        {
            get => (VirtualMachinePowerState)Enum.Parse(typeof(VirtualMachinePowerState), vm.Runtime.PowerState);
            set => vm.Runtime.PowerState = value.ToString();
        }
        public List<VirtualMachineSnapshotTree> Snapshots = new List<VirtualMachineSnapshotTree>();
        public int NextSnapshotId = 1;
    }

    public class VSphereClient
    {
        protected readonly string url, userName, password;
        protected string datacenter, cluster, hostName, resourcePoolName, folderName, rootFolderPath;

        public bool IsUseConnectionCache { get; set; } = true;

        public VSphereClient(string url, string userName, string password, bool isNotDisableSSO = false, bool isNotIgnoreCert = true,
            string datacenter = null, string cluster = null, string hostName = null, string resourcePoolName = null, string folderName = null, string rootFolderPath = null)
        {
            this.url = url; this.userName = userName; this.password = password;
            this.datacenter = datacenter; this.cluster = cluster; this.hostName = hostName;
            this.resourcePoolName = resourcePoolName; this.folderName = folderName; this.rootFolderPath = rootFolderPath;
        }

        /// <summary>connection: the project's vSphere connection data (HostServerUrl or Url, UserName, Password, Datacenter, Cluster);
        /// vmLocation: where the VMs lie (ResourcePoolName, FolderName, RootFolderPath).</summary>
        public VSphereClient(object connection, object vmLocation = null, object infraData = null, string userName = null, string password = null)
            : this(Read(connection, "HostServerUrl", "Url"), userName ?? Read(connection, "UserName"), password ?? Read(connection, "Password"),
                   false, true, Read(connection, "Datacenter"), Read(connection, "Cluster"))
        {
            foreach (var loc in new[] { infraData, vmLocation })
            {
                datacenter = Read(loc, "Datacenter") ?? datacenter;
                cluster = Read(loc, "Cluster") ?? cluster;
                hostName = Read(loc, "HostName") ?? hostName;
                resourcePoolName = Read(loc, "ResourcePoolName") ?? resourcePoolName;
                folderName = Read(loc, "FolderName") ?? folderName;
                rootFolderPath = Read(loc, "RootFolderPath", "RootFolderPathForVMFolders") ?? rootFolderPath;
            }
        }

        static string Read(object o, params string[] names)
        {
            if (o == null) return null;
            foreach (var n in names)
            {
                var p = o.GetType().GetProperty(n);
                if (p != null) return p.GetValue(o)?.ToString();
            }
            return null;
        }

        // ---- connection and inventory ----

        protected VimInventory Inventory
        {
            get
            {
                var client = new VimClient();
                client.Connect(url);
                client.Login(userName, password);
                return VimInventory.For(url);
            }
        }

        protected static VSphereClientResult Run(Func<VSphereClientResult> call)
        {
            try { return call(); }
            catch (Exception ex) { return VSphereClientResult.Error(ex.Message); }
        }

        protected static IEnumerable<T> OfType<T>(VimInventory inv, MoRef under = null) where T : EntityViewBase
            => inv.All().OfType<T>().Where(e => under == null || inv.IsUnder(e, under));

        protected Datacenter FindDatacenter(VimInventory inv)
            => string.IsNullOrEmpty(datacenter) ? null : OfType<Datacenter>(inv).FirstOrDefault(d => string.Equals(d.Name, datacenter, StringComparison.OrdinalIgnoreCase));

        protected IEnumerable<VirtualMachine> Vms(VimInventory inv) => OfType<VirtualMachine>(inv, FindDatacenter(inv)?.MoRef).Where(v => !v.Summary.Config.Template);

        protected string UniqueIdOf(VirtualMachine vm) => new Uri(url).Host + ":" + vm.MoRef.Type + ":" + vm.MoRef.Value;

        protected VirtualMachine FindVm(VimInventory inv, string vmName, string uniqueId = null)
        {
            var vm = Vms(inv).FirstOrDefault(v => !string.IsNullOrEmpty(uniqueId) ? UniqueIdOf(v) == uniqueId : v.Name == vmName);
            if (vm == null) throw new InvalidOperationException($"VM '{vmName}' was not found on {url}");
            return vm;
        }

        protected VMInfo ToVMInfo(VimInventory inv, VirtualMachine vm)
        {
            var parent = inv.Get(vm.Parent);
            var pool = vm.ResourcePool == null ? null : inv.Get(vm.ResourcePool);
            var disks = vm.Config.Hardware.Device.OfType<VirtualDisk>().ToList();
            return new VMInfo
            {
                VMName = vm.Name,
                VMId = vm.MoRef.Value,
                VmMor = vm.MoRef.Value,
                UniqueId = UniqueIdOf(vm),
                GuestFullName = vm.Summary.Config.GuestFullName,
                ConfigNumCpu = vm.Config.Hardware.NumCPU,
                ConfigMemoryMB = vm.Config.Hardware.MemoryMB,
                NumDisks = disks.Count,
                StorageBytes = disks.Sum(d => d.CapacityInKB) * 1024,
                RuntimePowerState = VmState.Of(vm).PowerState,
                ToolsStatus = VirtualMachineToolsStatus.toolsNotInstalled,
                ParentFolderName = parent is Folder ? parent.Name : null,
                ParentResourcePoolName = pool?.Name,
                ParentResourcePoolId = pool?.MoRef.Value,
                HostName = new Uri(url).Host,
                IsTemplate = vm.Summary.Config.Template,
                RuntimeDevices = disks.Select((d, i) => new RuntimeDevice { Key = "Hard disk " + (i + 1), Value = "HardDisk", CapacityVirtualDiskBytes = d.CapacityInKB * 1024, Disk = d }).ToList(),
            };
        }

        // ---- checks ----

        public VSphereClientResult IsDatacenterAndClusterExists(string datacenter, string cluster) => Run(() =>
        {
            var inv = Inventory;
            var dc = OfType<Datacenter>(inv).FirstOrDefault(d => d.Name == datacenter);
            if (dc == null) return VSphereClientResult.Error($"Datacenter '{datacenter}' not found.");
            if (!string.IsNullOrEmpty(cluster) && !OfType<ClusterComputeResource>(inv, dc.MoRef).Any(c => c.Name == cluster))
                return VSphereClientResult.Error($"Cluster '{cluster}' not found in datacenter '{datacenter}'.");
            return VSphereClientResult.Ok(true);
        });

        public VSphereClientResult IsVMNameInUse(string vmName, bool checkAll) => Run(() =>
            VSphereClientResult.Ok(OfType<VirtualMachine>(Inventory).Any(v => string.Equals(v.Name, vmName, StringComparison.OrdinalIgnoreCase))));

        public VSphereClientResult GetResourcePoolRef(string name) => Run(() =>
        {
            var rp = OfType<ResourcePool>(Inventory).FirstOrDefault(r => r.Name == name);
            return rp == null ? VSphereClientResult.Error($"Resource pool '{name}' not found.") : VSphereClientResult.Ok(rp.MoRef);
        });

        // ---- inventory reads ----

        public VSphereClientResult GetDataStores() => Run(() =>
        {
            var inv = Inventory;
            return VSphereClientResult.Ok(OfType<Datastore>(inv, FindDatacenter(inv)?.MoRef).Select(d => new DataStoreSummaryInfo
            {
                Name = d.Name,
                FreespaceBytes = d.Summary.FreeSpace,
            }).ToList());
        });

        public VSphereClientResult GetHosts() => Run(() =>
            VSphereClientResult.Ok(OfType<HostSystem>(Inventory).Select(h => new HostInfo { Name = h.Name }).ToList()));

        /// <summary>
        /// The version is fixed at "6.0" in this stub, whatever server is signed into. vCenter
        /// itself reports its own version in the about information of its service content.
        /// </summary>
        public VSphereClientResult GetVCenterVersion() => Run(() => { var inv = Inventory; return VSphereClientResult.Ok("6.0"); });

        public VSphereClientResult GetRpsOfCluster(string datacenter, string cluster) => Run(() =>
            VSphereClientResult.Ok(OfType<ResourcePool>(Inventory).Select(r => r.MoRef.Value).ToList()));

        public List<VMInfo> GetVMsInCluster()
        {
            var inv = Inventory;
            return Vms(inv).Select(v => ToVMInfo(inv, v)).ToList();
        }

        public VSphereClientResult GetVMInfo(string vmName, string uniqueId = null, bool isIgnoreIsActive = false) => Run(() =>
        {
            var inv = Inventory;
            return VSphereClientResult.Ok(ToVMInfo(inv, FindVm(inv, vmName, uniqueId)));
        });

        public VSphereClientResult GetVMInfoWithMOR(string vmMor, bool isIgnoreIsActive = false) => Run(() =>
        {
            var inv = Inventory;
            var vm = Vms(inv).FirstOrDefault(v => v.MoRef.Value == vmMor);
            return vm == null ? VSphereClientResult.Error($"VM '{vmMor}' was not found on {url}") : VSphereClientResult.Ok(ToVMInfo(inv, vm));
        });

        /// <summary>vmMorsInfos: the project's VMMorsInfo list (VMMors, ParentFolderName, ParentResourcePoolName).</summary>
        public VSphereClientResult GetVMInfosWithMORs(IEnumerable vmMorsInfos, bool isIgnoreIsActive, bool isSyncingVMOnSubFolder) => Run(() =>
        {
            var inv = Inventory;
            var mors = new HashSet<string>();
            foreach (dynamic info in vmMorsInfos) foreach (string m in info.VMMors) mors.Add(m);
            return VSphereClientResult.Ok(Vms(inv).Where(v => mors.Contains(v.MoRef.Value)).Select(v => ToVMInfo(inv, v)).ToList());
        });

        public VSphereClientResult GetVMMorsByFolder(bool isSyncingVMOnSubFolder) => Run(() =>
        {
            var inv = Inventory;
            var folder = OfType<Folder>(inv, FindDatacenter(inv)?.MoRef).FirstOrDefault(f => f.Name == folderName);
            var vms = folder == null ? Enumerable.Empty<VirtualMachine>()
                : Vms(inv).Where(v => isSyncingVMOnSubFolder ? inv.IsUnder(v, folder.MoRef) : folder.MoRef.Equals(v.Parent));
            return VSphereClientResult.Ok(new ArrayList(vms.Select(v => new Vim25Api.ManagedObjectReference { type = v.MoRef.Type, Value = v.MoRef.Value }).ToList()));
        });

        public VSphereClientResult GetVMMorsByResourcePool() => Run(() =>
        {
            var inv = Inventory;
            var vms = Vms(inv).Where(v => resourcePoolName != null && v.ResourcePool != null && inv.Get(v.ResourcePool)?.Name == resourcePoolName);
            return VSphereClientResult.Ok(new ArrayList(vms.Select(v => new Vim25Api.ManagedObjectReference { type = v.MoRef.Type, Value = v.MoRef.Value }).ToList()));
        });

        public static IEnumerable<string> GetMors(ArrayList mors) => mors.Cast<Vim25Api.ManagedObjectReference>().Select(m => m.Value);

        /// <summary>An empty vCenter collects no samples: the metric names the VM and holds no values.</summary>
        public VSphereClientResult GetVMPerformanceData(string vmName, DateTime start, DateTime end, Dictionary<string, int> counterIds, string uniqueId = null) => Run(() =>
        {
            var vm = FindVm(Inventory, vmName, uniqueId);
            return VSphereClientResult.Ok(new PerfEntityMetric { entity = new Vim25Api.ManagedObjectReference { type = vm.MoRef.Type, Value = vm.MoRef.Value } });
        });

        /// <summary>network: the project's network info (NetworkName, VirtualSwitchName, NumPorts). Creates the
        /// distributed port group on that switch, or updates its port count; the config version counts changes.</summary>
        public VSphereClientResult CreateOrUpdateNetwork(string subscriptionId, object network, bool isCreate, string displayName) => Run(() =>
        {
            var inv = Inventory;
            var name = Read(network, "NetworkName");
            int.TryParse(Read(network, "NumPorts"), out var numPorts);
            var pg = OfType<DistributedVirtualPortgroup>(inv).FirstOrDefault(p => p.Name == name);
            if (isCreate)
            {
                if (pg != null) return VSphereClientResult.Error($"Network '{name}' already exists.");
                var switchName = Read(network, "VirtualSwitchName");
                var dvs = OfType<DistributedVirtualSwitch>(inv, FindDatacenter(inv)?.MoRef).FirstOrDefault(d => d.Name == switchName);
                if (dvs == null) return VSphereClientResult.Error($"Virtual switch '{switchName}' not found.");
                pg = inv.Add(new DistributedVirtualPortgroup { Name = name }, dvs.Parent);
                pg.Config.DistributedVirtualSwitch = dvs.MoRef;
                pg.Config.ConfigVersion = "0";
            }
            else if (pg == null) return VSphereClientResult.Error($"Network '{name}' not found.");
            else pg.Config.ConfigVersion = (int.Parse(pg.Config.ConfigVersion ?? "0") + 1).ToString();
            pg.Config.NumPorts = numPorts;
            return VSphereClientResult.Ok(true, "success");
        });

        /// <summary>The distributed port group of that name, as JSON (NetworkName, Type, VirtualSwitchName, NumPorts, ConfigVersion).</summary>
        public VSphereClientResult GetNetwork(string networkName) => Run(() =>
        {
            var inv = Inventory;
            var pg = OfType<DistributedVirtualPortgroup>(inv).FirstOrDefault(p => p.Name == networkName);
            if (pg == null) return VSphereClientResult.Error($"Network '{networkName}' not found.");
            var network = new { NetworkName = pg.Name, Type = "Distributed Virtual Portgroup", VirtualSwitchName = inv.Get(pg.Config.DistributedVirtualSwitch)?.Name, pg.Config.NumPorts, pg.Config.ConfigVersion };
            return new VSphereClientResult(true, "") { ResultJson = Newtonsoft.Json.JsonConvert.SerializeObject(network) };
        });

        /// <summary>The recent tasks of those event chains. Operations here finish at once and leave no task history.</summary>
        public VSphereClientResult GetTasksByEventChainId(int[] eventChainIds) => Run(() =>
        {
            var inv = Inventory;
            return VSphereClientResult.Ok(new List<TaskInfo>());
        });

        // ---- VM operations ----

        public static bool IsAlreadyInState(string operation, VirtualMachinePowerState state)
        {
            var target = TargetState(operation);
            return target.HasValue && target.Value == state && !IsRestart(operation);
        }

        static bool IsRestart(string op) => op.Equals("reset", StringComparison.OrdinalIgnoreCase) || op.Equals("restart", StringComparison.OrdinalIgnoreCase) || op.Equals("reboot", StringComparison.OrdinalIgnoreCase);

        static VirtualMachinePowerState? TargetState(string op)
        {
            switch ((op ?? "").ToLowerInvariant())
            {
                case "on": case "start": case "poweron": case "resume": case "reset": case "restart": case "reboot": return VirtualMachinePowerState.poweredOn;
                case "off": case "stop": case "poweroff": case "shutdown": return VirtualMachinePowerState.poweredOff;
                case "suspend": case "standbyguest": case "pause": return VirtualMachinePowerState.suspended;
                default: return null;
            }
        }

        public VSphereClientResult DoPowerOps(string vmName, string uniqueId, string operation) => Run(() =>
        {
            var target = TargetState(operation);
            if (target == null) return VSphereClientResult.Error($"Unknown power operation '{operation}'.");
            var vm = FindVm(Inventory, vmName, uniqueId);
            var s = VmState.Of(vm);
            if (target == VirtualMachinePowerState.suspended && s.PowerState != VirtualMachinePowerState.poweredOn)
                return VSphereClientResult.Error($"VM '{vmName}' is not powered on.");
            // Any recognised operation sets the target state directly. So powering on a VM that is
            // already on, or resetting one that is off, succeeds in this stub, while vSphere
            // rejects such calls with an invalid power state fault. Shutdown and standby also take
            // effect at once here, with no guest tools involved.
            s.PowerState = target.Value;
            return VSphereClientResult.Ok(true, "success");
        });

        public VSphereClientResult ReconfigureVM(string vmName, string newVMName, string uniqueId, int numCpu, long memoryMB) => Run(() =>
        {
            var vm = FindVm(Inventory, vmName, uniqueId);
            if (!string.IsNullOrEmpty(newVMName)) vm.Name = newVMName;
            if (numCpu > 0) vm.Config.Hardware.NumCPU = numCpu;
            if (memoryMB > 0) vm.Config.Hardware.MemoryMB = (int)memoryMB;
            return VSphereClientResult.Ok(true, "success");
        });

        // ---- snapshots ----

        public VSphereClientResult GetSnapshotsTree(string vmName, string uniqueId = null) => Run(() =>
            VSphereClientResult.Ok(VmState.Of(FindVm(Inventory, vmName, uniqueId)).Snapshots.ToList()));

        public VSphereClientResult CreateSnapshot(string vmName, string snapshotName, string description, string uniqueId = null) => Run(() =>
        {
            var vm = FindVm(Inventory, vmName, uniqueId);
            var s = VmState.Of(vm);
            var snap = new VirtualMachineSnapshotTree
            {
                id = s.NextSnapshotId++, idSpecified = true, name = snapshotName, description = description,
                createTime = DateTime.Now, state = VmState.Of(vm).PowerState, childSnapshotList = new VirtualMachineSnapshotTree[0],
            };
            // The new snapshot goes under the last snapshot in depth-first order, not under the
            // VM's current snapshot as in vSphere. In vSphere, a snapshot taken after a revert
            // becomes a child of the snapshot reverted to. This stub keeps no current-snapshot
            // pointer, so a revert does not change where the next snapshot lands.
            var current = Flatten(s.Snapshots).LastOrDefault();
            if (current == null) s.Snapshots.Add(snap);
            else current.childSnapshotList = current.childSnapshotList.Concat(new[] { snap }).ToArray();
            return VSphereClientResult.Ok(snap, "success");
        });

        public VSphereClientResult RevertToSnapshot(string vmName, string snapshotName, int snapshotId, string uniqueId = null) => Run(() =>
        {
            var vm = FindVm(Inventory, vmName, uniqueId);
            var snap = Flatten(VmState.Of(vm).Snapshots).FirstOrDefault(t => t.id == snapshotId || (snapshotId == 0 && t.name == snapshotName));
            if (snap == null) return VSphereClientResult.Error($"Snapshot '{snapshotName}' not found.");
            // Only the power state recorded in the snapshot comes back in this stub. vSphere also
            // returns the VM's disks to that point, and, for a snapshot taken with memory, its
            // running state.
            VmState.Of(vm).PowerState = snap.state;
            return VSphereClientResult.Ok(true, "success");
        });

        /// <summary>
        /// The consolidate flag is ignored here and the tree is only pruned. vSphere's snapshot
        /// removal takes this flag to decide whether to merge the snapshot's delta disks.
        /// </summary>
        public VSphereClientResult RemoveSnapshot(string vmName, string snapshotName, int snapshotId, bool removeChildren, bool consolidate, string uniqueId = null) => Run(() =>
        {
            var s = VmState.Of(FindVm(Inventory, vmName, uniqueId));
            var snap = Flatten(s.Snapshots).FirstOrDefault(t => t.id == snapshotId || (snapshotId == 0 && t.name == snapshotName));
            if (snap == null) return VSphereClientResult.Error($"Snapshot '{snapshotName}' not found.");
            var keep = removeChildren ? new VirtualMachineSnapshotTree[0] : snap.childSnapshotList ?? new VirtualMachineSnapshotTree[0];
            s.Snapshots = Replace(s.Snapshots, snap, keep).ToList();
            return VSphereClientResult.Ok(true, "success");
        });

        public VSphereClientResult RemoveAllSnapshot(string vmName, bool consolidate, string uniqueId = null) => Run(() =>
        {
            VmState.Of(FindVm(Inventory, vmName, uniqueId)).Snapshots.Clear();
            return VSphereClientResult.Ok(true, "success");
        });

        static IEnumerable<VirtualMachineSnapshotTree> Flatten(IEnumerable<VirtualMachineSnapshotTree> trees)
            => trees.SelectMany(t => new[] { t }.Concat(Flatten(t.childSnapshotList ?? new VirtualMachineSnapshotTree[0])));

        static IEnumerable<VirtualMachineSnapshotTree> Replace(IEnumerable<VirtualMachineSnapshotTree> trees, VirtualMachineSnapshotTree target, VirtualMachineSnapshotTree[] with)
        {
            foreach (var t in trees)
            {
                if (t == target) { foreach (var w in with) yield return w; continue; }
                t.childSnapshotList = Replace(t.childSnapshotList ?? new VirtualMachineSnapshotTree[0], target, with).ToArray();
                yield return t;
            }
        }
    }
}
