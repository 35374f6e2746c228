/*
 * Fills the VimInventory kept for a URL with a datacenter, a resource pool, a tenant folder and
 * the named VMs. It then seeds a matching connection, subscription and VM config in the test
 * database, runs the sync and VM status scheduled tasks, and reads back what they stored. Seed
 * reads the first VM's UniqueId through the vSphere client so that the config record matches the
 * VM the tasks will find. Each test uses its own URL and port, so the two inventories hold
 * separate VMs.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Threading;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.Tasks;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using VMware.Vim;
using Xunit;

namespace SelbeLix.Tests
{
    // vConnect's VM sync and runtime-state tasks against the vCenter stand-in, own database
    // selbelix_test_vconnect_sync.
    public class VConnectSyncTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_sync", "selbelix", "selbelix");

        /// <summary>
        /// Every call builds the factory on this class's database through
        /// VConnectTestDatabase.Create.
        /// </summary>
        static VConnectRepositoryFactory Factory()
        {
            return VConnectTestDatabase.Create(DbSetting);
        }

        // A vCenter (stand-in at url) whose tenant folder and pool hold the named VMs (2 CPUs, 4 GB,
        // powered off), a vCenter connection to it, a subscription on that connection, and a VM config
        // for the first VM. Returns the connection and config ids.
        static Tuple<int, int> Seed(VConnectRepositoryFactory factory, string url, string subscriptionId, params string[] vmNames)
        {
            // The pool goes under the datacenter's host folder and the folder under its VM folder.
            // Their names must match the subscription's ResourcePoolName and FolderName below.
            var inventory = VimInventory.For(url);
            var dc = inventory.Add(new Datacenter { Name = "DC-sync" }, null);
            var pool = inventory.Add(new ResourcePool { Name = "rp-tenant" }, dc.HostFolder);
            var folder = inventory.Add(new Folder { Name = "tenant-vms" }, dc.VmFolder);
            foreach (var name in vmNames)
            {
                // Each VM is placed in the tenant pool and folder. Its 2 CPUs and 4096 MB match
                // the Medium compute instance seeded later.
                var vm = inventory.Add(new VirtualMachine { Name = name, ResourcePool = pool.MoRef }, folder.MoRef);
                vm.Config.Hardware.NumCPU = 2;
                vm.Config.Hardware.MemoryMB = 4096;
            }
            // Only the first VM's UniqueId is read, so vmNames must hold at least one name; it is
            // stored both as a column and as the VMUniqueId property.
            var uniqueId = new SimpleClient.VSphereClient(url, "administrator@vsphere.local", "secret", datacenter: "DC-sync")
                .GetVMInfo(vmNames[0]).GetResult<SimpleClient.VMInfo>().UniqueId;

            using (var repo = (VConnectDataContext)factory.Create())
            {
                var connection = new PlatformConnectionData { ConnectionName = "vc-sync", ConnectionType = ConnectionTypeEnum.VCenter, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                // The connection's custom properties repeat the URL, credentials and datacenter
                // used for the lookup above, so the tasks reach the same inventory.
                connection.SetCustomProperty("HostServerUrl", url);
                connection.SetCustomProperty("UserName", "administrator@vsphere.local");
                connection.SetCustomProperty("Password", "secret");
                connection.SetCustomProperty("Datacenter", "DC-sync");
                repo.PlatformConnections.Add(connection);
                repo.Subscriptions.Add(new SubscriptionData
                {
                    SubscriptionId = subscriptionId, SubscriptionName = "Sync", AdminId = "admin@example.test",
                    FolderName = "tenant-vms", ResourcePoolName = "rp-tenant", RootFolderPathForVMFolders = "DC-sync/vm",
                    CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow
                });
                // Saved here because the subscription link below needs the ConnectionId assigned
                // on save.
                repo.SaveChanges();
                // Links the subscription to the connection the tasks will sync.
                repo.SubscriptionConnections.Add(new SubscriptionConnectionsData { SubscriptionId = subscriptionId, ConnectionId = connection.ConnectionId, ConnectionName = "vc-sync", ConnectionType = ConnectionTypeEnum.VCenter });
                // 2 cores and 4096 MB, the same as the VMs in the inventory.
                var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Medium", Category = "General", CPUCores = 2, MemoryMB = 4096, IsEnabled = true });
                var vmConfig = new VMConfigData
                {
                    SubscriptionId = subscriptionId, VMName = vmNames[0], UniqueId = uniqueId, ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.VCenter,
                    ComputeInstanceId = size.Id, CurrentState = ResourceConfigState.Created, DesiredState = ResourceConfigState.Created, OperationStatus = ResourceConfigOperationStatus.Succeeded,
                    CreateTime = DateTime.UtcNow, LastConfigUpdatedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow
                };
                // The config records the tenant folder by name.
                vmConfig.SetCustomProperty("FolderName", "tenant-vms");
                vmConfig.SetCustomProperty("VMUniqueId", uniqueId);
                repo.VMConfigDatas.Add(vmConfig);
                repo.SaveChanges();
                // Item1 is the connection id and Item2 the VM config id.
                return Tuple.Create(connection.ConnectionId, vmConfig.Id);
            }
        }

        [Fact]
        public void SyncTask_UpdatesTheRecordedVM_AndLeavesNewVMsUnmanagedWithoutALicence()
        {
            var factory = Factory();
            // Two VMs: app01 has a config record, while app02 exists only in the inventory.
            var ids = Seed(factory, "https://127.0.0.1:18451/sdk", "sub-sync", "app01", "app02");

            // The connection is queued for sync before the task runs; DoProcess then works on
            // queued connections.
            SyncScheduledTask.AddConnectionToSync(ids.Item1, ConnectionTypeEnum.VCenter);
            new SyncScheduledTask(factory).DoProcess();

            using (var repo = (VConnectDataContext)factory.Create())
            {
                // The recorded VM, found in the tenant folder, gets the subscription's root folder path.
                var config = repo.VMConfigDatas.Single(v => v.Id == ids.Item2);
                // The value comes from the subscription's RootFolderPathForVMFolders, so a
                // matching check shows the sync wrote back to the recorded VM.
                Assert.Equal("DC-sync/vm", config.GetCustomProperty("RootFolderPath"));
                // The VM new to vConnect is not taken under management: there is no licence.
                Assert.Empty(repo.VMConfigDatas.Where(v => v.VMName == "app02").ToList());
            }
        }

        [Fact]
        public void StatusUpdater_StoresThePowerStateFoundInVCenter()
        {
            var factory = Factory();
            var ids = Seed(factory, "https://127.0.0.1:18452/sdk", "sub-status", "db01");
            // The config is loaded with its ComputeInstance included because the updater reads the
            // size after this context is disposed.
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // As VirtualMachineInfoMapper hands it over: its size loaded (the updater reads it after this context is gone).
                VMStatusUpdaterScheduledTask.AddToAccessList(repo.VMConfigDatas.Include(v => v.ComputeInstance).Single(v => v.Id == ids.Item2));
            }

            // A VM is refreshed once it has waited one period (30 s) on the access list.
            Thread.Sleep(TimeSpan.FromSeconds(31));
            // Runs after the 31-second wait, one second past the 30-second period, so the VM is
            // due for refresh.
            new VMStatusUpdaterScheduledTask(factory).DoProcess();

            using (var repo = (VConnectDataContext)factory.Create())
            {
                // Exactly one runtime row is expected for the config.
                var runtime = repo.VMRuntimeDatas.Single(r => r.VMConfigDataId == ids.Item2);
                // Seeded VMs are powered off, so the stored power state is Stopped.
                Assert.Equal(ResourceRuntimeState.Stopped, runtime.RuntimePowerState);
            }
        }
    }
}
