using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using VMware.Vim;
using Xunit;

namespace SelbeLix.Tests
{
    // vCenter operations (066) against the vCenter stand-in (VMware.Vim / SimpleClient), own database
    // selbelix_test_vcenter_ops.
    public class VCenterOperationsTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vcenter_ops", "selbelix", "selbelix");

        static VConnectRepositoryFactory Factory()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            return factory;
        }

        [Fact]
        public void DiscoverVCenterVMs_RecordsTheVMsOfTheConnectionsDatacenter()
        {
            var factory = Factory();
            const string url = "https://127.0.0.1:18443/sdk";
            var inventory = VimInventory.For(url);
            var dc = inventory.Add(new Datacenter { Name = "DC-ops" }, null);
            var vm = inventory.Add(new VirtualMachine { Name = "web01" }, dc.VmFolder);
            vm.Config.Hardware.NumCPU = 2;
            vm.Config.Hardware.MemoryMB = 4096;
            inventory.Add(new VirtualMachine { Name = "elsewhere" }, null);

            int connectionId;
            long jobId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var connection = new PlatformConnectionData { ConnectionName = "vc-ops", ConnectionType = ConnectionTypeEnum.VCenter, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                connection.SetCustomProperty("HostServerUrl", url);
                connection.SetCustomProperty("UserName", "administrator@vsphere.local");
                connection.SetCustomProperty("Password", "secret");
                connection.SetCustomProperty("Datacenter", "DC-ops");
                repo.PlatformConnections.Add(connection);
                var job = new DiscoveryJobData { CreatedDate = DateTime.UtcNow, SubmittedByUser = "admin" };
                repo.DiscoveryJobs.Add(job);
                repo.SaveChanges();
                connectionId = connection.ConnectionId;
                jobId = job.Id;
            }

            var op = new DiscoverVCenterVMsOp(factory, new JsonParameters { { "PlatformConnectionId", connectionId.ToString() }, { "DiscoveryJobId", jobId.ToString() } });
            var result = op.Execute();

            Assert.Equal(OperationResultStatus.CompletedWithSuccess, result.ResultStatus);
            Assert.Equal("Discovered 1 VMs in this vCenter.", result.ResultMessage);
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var found = Assert.Single(repo.DiscoveredResources.Where(r => r.DiscoveryJobId == jobId).ToList());
                Assert.Equal("web01", found.ResourceName);
                Assert.Equal("2", found.Config1);
                Assert.Equal("4096", found.Config2);
                Assert.Equal(ResourceRuntimeState.Stopped, found.RuntimeState);
            }
        }
    }
}
