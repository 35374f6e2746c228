/*
 * Checks that the tenant controller refuses to delete a VM config without a licence and leaves it
 * untouched, while snapshot listing still reads live from vCenter. SeedVm puts a datacenter and a
 * VM into the inventory at Url and records the tenant's config for that VM. The test then makes a
 * snapshot straight through the vSphere client, calls the API, and finally reads the database to
 * see that nothing changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Snapshots;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using VMware.Vim;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // VM day-2 operations of the tenant controller: delete and snapshots, on a VM of the
    // vCenter stand-in; own database selbelix_test_vconnect_day2.
    public class VConnectTenantDay2ApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_day2", "selbelix", "selbelix");
        /// <summary>
        /// The same address keys the inventory built in SeedVm and is stored as the connection's
        /// HostServerUrl, so the API reaches exactly the objects seeded here.
        /// </summary>
        const string Url = "https://127.0.0.1:18497/sdk";

        // A running VM "app01" in the stand-in's datacenter, and the tenant's config of it.
        static int SeedVm(VConnectRepositoryFactory factory, string subscriptionId)
        {
            var inventory = VimInventory.For(Url);
            var dc = inventory.Add(new Datacenter { Name = "DC-day2" }, null);
            inventory.Add(new VirtualMachine { Name = "app01" }, dc.VmFolder);
            var connection = new PlatformConnectionData { ConnectionName = "vc-day2", ConnectionType = ConnectionTypeEnum.VCenter, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
            connection.SetCustomProperty("HostServerUrl", Url);
            connection.SetCustomProperty("UserName", "administrator@vsphere.local");
            connection.SetCustomProperty("Password", "secret");
            // Returns the id of the stored VM config, which the test passes as VmConfigDataId in
            // every request.
            return VConnectTenantApiTests.SeedVm(factory, subscriptionId, "app01", connection);
        }

        [Fact]
        public void DeleteVMConfig_IsRefusedWithoutALicence_NothingQueued_ButGetSnapshotsListsTheVCentersSnapshots()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            var vmId = SeedVm(factory, "sub-day2");
            // The snapshot is made on vCenter directly, not through the API, so GetSnapshots can
            // only list it by reading vCenter.
            new SimpleClient.VSphereClient(Url, "administrator@vsphere.local", "secret", datacenter: "DC-day2").CreateSnapshot("app01", "before-patch", "monthly patch");
            using (UseDatabase(DbSetting))
            using (var client = Client())
            {
                var delete = client.PostAsJsonAsync("test/Tenant/DeleteVMConfig?subscriptionId=sub-day2", new DeleteVMConfigInput { SubscriptionId = "sub-day2", VmConfigDataId = vmId }).Result;
                Assert.False(delete.IsSuccessStatusCode);
                Assert.Contains("No valid product licence is activated.", delete.Content.ReadAsStringAsync().Result);

                var snapshots = Read<List<SnapshotInfo>>(client.PostAsJsonAsync("test/Tenant/GetSnapshots?subscriptionId=sub-day2", new SnapshotInput { VMConfigDataId = vmId }).Result);
                var snapshot = Assert.Single(snapshots);
                Assert.Equal("before-patch", snapshot.Name);
                Assert.Equal("monthly patch", snapshot.Description);
                // The snapshot read from vCenter comes back tagged with the tenant's config id
                // that was sent in the request.
                Assert.Equal(vmId, snapshot.VmConfigDataId);
            }
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var vm = repo.VMConfigDatas.Single(v => v.Id == vmId);
                // Desired state and status are unchanged, so the refused delete did not mark the
                // VM for deletion.
                Assert.Equal(ResourceConfigState.Created, vm.DesiredState);
                Assert.Equal(ResourceConfigOperationStatus.Succeeded, vm.OperationStatus);
                // No deployment row exists, so no delete job was queued.
                Assert.Empty(repo.Deployments.ToList());
            }
        }
    }
}
