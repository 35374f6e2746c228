/*
 * Tests the vCenter operations against an in-memory VimInventory keyed by a per-test URL, with
 * rows in the selbelix_test_vcenter_ops database. Each test seeds connections, subscriptions,
 * templates and VM configs through a VConnectDataContext and saves them. It then runs an operation
 * directly or stores a deployment and runs it through VConnectTestDatabase.RunDeployment. Finally
 * it checks both the inventory and a fresh context. The helpers form a chain: AddTenantOfVCenter
 * calls AddVCenterConnection and saves, and AddVM needs the ID that AddTenantOfVCenter returns.
 * Every test uses its own port in the URL, so inventories never mix.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.VMWare.Operations.CodedOperationTemplates;
using VMware.Vim;
using Xunit;

namespace SelbeLix.Tests
{
    // vCenter operations against the vCenter stand-in (VMware.Vim / SimpleClient), own database
    // selbelix_test_vcenter_ops.
    public class VCenterOperationsTests
    {
        /// <summary>
        /// All tests share this database; they keep apart through distinct connection names,
        /// datacenters and URLs, not separate databases.
        /// </summary>
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vcenter_ops", "selbelix", "selbelix");

        static VConnectRepositoryFactory Factory()
        {
            // A fresh factory is made on each call; every context it creates is disposed by the
            // caller's using block.
            return VConnectTestDatabase.Create(DbSetting);
        }

        [Fact]
        public void DiscoverVCenterVMs_RecordsTheVMsOfTheConnectionsDatacenter()
        {
            var factory = Factory();
            const string url = "https://127.0.0.1:18443/sdk";
            // Objects added here with a parent land under that parent's folder; a null parent puts
            // them outside any datacenter.
            var inventory = VimInventory.For(url);
            var dc = inventory.Add(new Datacenter { Name = "DC-ops" }, null);
            var vm = inventory.Add(new VirtualMachine { Name = "web01" }, dc.VmFolder);
            vm.Config.Hardware.NumCPU = 2;
            vm.Config.Hardware.MemoryMB = 4096;
            vm.Config.Hardware.Device = new VirtualDevice[] { new VirtualDisk { CapacityInKB = 40 * 1024 * 1024 } };
            // This VM has no datacenter parent, so discovery of DC-ops must skip it, which is why
            // the message counts 1 VM.
            inventory.Add(new VirtualMachine { Name = "elsewhere" }, null);

            int connectionId;
            long jobId;
            // IDs are read only after SaveChanges, since the connection and job IDs are set when
            // the rows are saved; the operation then opens its own context through the factory.
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var connection = AddVCenterConnection(repo, url, "DC-ops", null);
                var job = new DiscoveryJobData { CreatedDate = DateTime.UtcNow, SubmittedByUser = "admin" };
                repo.DiscoveryJobs.Add(job);
                repo.SaveChanges();
                connectionId = connection.ConnectionId;
                jobId = job.Id;
            }

            // Both IDs are passed as strings because JsonParameters holds string values.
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
                // Worked numbers: the disk's 40*1024*1024 = 41,943,040 KB divided by 1024 gives
                // 40960, so Config4 holds the disk size in MB.
                Assert.Equal("40960", found.Config4);
                // web01's power state is never set in this test, and it is recorded as Stopped.
                Assert.Equal(ResourceRuntimeState.Stopped, found.RuntimeState);
            }
        }

        // The connection of the vCenter at url (its datacenter and cluster), added to the context.
        static PlatformConnectionData AddVCenterConnection(VConnectDataContext repo, string url, string datacenter, string cluster)
        {
            // The entity is only added to the context, not saved; callers must call SaveChanges
            // before its ConnectionId is usable.
            var connection = new PlatformConnectionData { ConnectionName = "vc-" + datacenter, ConnectionType = ConnectionTypeEnum.VCenter, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
            connection.SetCustomProperty("HostServerUrl", url);
            connection.SetCustomProperty("UserName", "administrator@vsphere.local");
            connection.SetCustomProperty("Password", "secret");
            connection.SetCustomProperty("Datacenter", datacenter);
            // The cluster may be null; the delete, restore and bulk tests pass null.
            connection.SetCustomProperty("Cluster", cluster);
            return repo.PlatformConnections.Add(connection);
        }

        // The connection of a vCenter whose HTTP face the scriptlets reach, with the tenant of sub-vc (its pool and folder).
        static int AddTenantOfVCenter(VConnectDataContext repo, string url, string datacenter, string cluster)
        {
            var connection = AddVCenterConnection(repo, url, datacenter, cluster);
            // The pool name rp-tenant and folder name tenant are what the deploy test expects the
            // VM to land in. The quota of 8 cores and 16384 MB leaves room for one 2-core, 4096 MB
            // VM.
            repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-vc", SubscriptionName = "Vc", AdminId = "tenant@example.test", ResourcePoolName = "rp-tenant", FolderName = "tenant", CoresQuota = 8, MemoryMBQuota = 16384, CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
            repo.SaveChanges();
            return connection.ConnectionId;
        }

        // A VM config of a real-time size (the unit its usage counts cores in).
        static VMConfigData AddVM(VConnectDataContext repo, string name, int connectionId, int? templateId)
        {
            // Each call makes its own size, named after the VM. Its 2 cores and 4096 MB are what
            // the deploy test reads back from the made VM.
            var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Medium-" + name, Category = SelbeLix.WAP.VConnect.Api.Service.ObjectCategoryNames.RealTimeCI, CPUCores = 2, MemoryMB = 4096, IsEnabled = true });
            // The config belongs to subscription sub-vc and the tenant's user; templateId is null
            // when no deploy from a template is run.
            return (VMConfigData)repo.AddVMConfig("sub-vc", new CreateVMConfigInput { VMName = name, VMTemplateId = templateId, ComputeInstanceId = size.Id, ConnectionId = connectionId, ConnectionType = ConnectionTypeEnum.VCenter, TemplateParamValues = new ParameterValues() }, null, "tenant@example.test");
        }

        // DeployVMTemplate run by the deployment service: its steps' scriptlets, through the PowerCLI stand-in module and
        // the vCenter's HTTP face, make the tenant's resource pool, the VM from its template in the tenant's folder, give
        // it its size and power it on; the config ends Created, with the VM's unique id read back from the vCenter.
        [Fact]
        public void DeployVMTemplate_RunByTheDeploymentService_MakesThePoweredOnVMFromItsTemplate()
        {
            var factory = Factory();
            const string url = "https://127.0.0.1:18701/sdk";
            var inventory = VimInventory.For(url);
            var dc = inventory.Add(new Datacenter { Name = "DC-deploy" }, null);
            inventory.Add(new ClusterComputeResource { Name = "CL-deploy" }, dc.HostFolder);
            inventory.Add(new VirtualMachine { Name = "ubuntu-tmpl" }, dc.VmFolder).Summary.Config.Template = true;
            int vmId;
            long deploymentId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                repo.AddOrUpdateAppSetting(VConnectDataContext.MiscSettingsGroupName, VConnectDataContext.IsCreateResourcePoolPerTenantSetting, "true", false);
                var connectionId = AddTenantOfVCenter(repo, url, "DC-deploy", "CL-deploy");
                // The template's Name matches the inventory VM ubuntu-tmpl, which links the
                // database template to the vCenter object.
                var template = new VMTemplateDefData { Name = "ubuntu-tmpl", DisplayName = "Ubuntu", IsEnabled = true, Platform = OSPlatform.Linux,
                    Connection = new VSphereConnectionData { ConnectionName = "vc-deploy", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow } };
                repo.VMTemplateDefs.Add(template);
                repo.SaveChanges();
                var vm = AddVM(repo, "vc-web01", connectionId, template.VMTemplateId);
                vmId = vm.Id;
                var deploy = new DeployVMTemplate(vm.VMName, template.VMTemplateId, connectionId, vm.Id, "sub-vc", "tenant@example.test", true, null, true);
                // The deployment is stored as data through SqlOperationsRepository, and its
                // DeploymentId is all RunDeployment needs.
                deploymentId = new SqlOperationsRepository(factory).Add(deploy.GetDeploymentData()).DeploymentId;
            }

            VConnectTestDatabase.RunDeployment(factory, deploymentId);

            // Single fails unless the deploy made exactly one VM with the config's name.
            var made = inventory.All().OfType<VirtualMachine>().Single(v => v.Name == "vc-web01");
            Assert.False(made.Summary.Config.Template);
            Assert.Equal("poweredOn", made.Runtime.PowerState);
            Assert.Equal(2, made.Config.Hardware.NumCPU);
            Assert.Equal(4096, made.Config.Hardware.MemoryMB);
            Assert.Equal("tenant", inventory.Get(made.Parent).Name);
            Assert.Equal("rp-tenant", inventory.Get(made.ResourcePool).Name);
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var config = repo.VMConfigDatas.Single(v => v.Id == vmId);
                Assert.Equal(ResourceConfigState.Created, config.CurrentState);
                // The unique ID has the form host:VirtualMachine:managed-object-ID, read back from
                // the made VM's MoRef.
                Assert.Equal("127.0.0.1:VirtualMachine:" + made.MoRef.Value, config.UniqueId);
            }
        }

        // DeleteVMTemplate run by the deployment service: OnDeleteVM powers the VM off and removes it from the vCenter
        // (found by the id in its unique id); the config ends Deleted.
        [Fact]
        public void DeleteVMTemplate_RunByTheDeploymentService_RemovesTheVMAndMarksItDeleted()
        {
            var factory = Factory();
            const string url = "https://127.0.0.1:18702/sdk";
            var inventory = VimInventory.For(url);
            var dc = inventory.Add(new Datacenter { Name = "DC-delete" }, null);
            var made = inventory.Add(new VirtualMachine { Name = "vc-db01" }, inventory.Add(new Folder { Name = "tenant" }, dc.VmFolder).MoRef);
            // The VM starts powered on, so the delete must power it off before removing it.
            made.Runtime.PowerState = "poweredOn";
            int vmId;
            long deploymentId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var connectionId = AddTenantOfVCenter(repo, url, "DC-delete", null);
                var vm = AddVM(repo, "vc-db01", connectionId, null);
                // The delete finds the VM by the managed-object ID in this unique ID, not by its
                // name.
                vm.UniqueId = "127.0.0.1:VirtualMachine:" + made.MoRef.Value;
                // Where its deploy put it.
                vm.ResourcePoolName = "rp-tenant";
                vm.FolderName = "tenant";
                repo.SaveChanges();
                vmId = vm.Id;
                var delete = new DeleteVMTemplate(vm.VMName, connectionId, vm.Id, "sub-vc", "tenant@example.test", null, true);
                deploymentId = new SqlOperationsRepository(factory).Add(delete.GetDeploymentData()).DeploymentId;
            }

            VConnectTestDatabase.RunDeployment(factory, deploymentId);

            // Get returns null once the object has been removed from the inventory.
            Assert.Null(inventory.Get(made.MoRef));
            using (var repo = (VConnectDataContext)factory.Create())
            {
                Assert.Equal(ResourceConfigState.Deleted, repo.VMConfigDatas.Single(v => v.Id == vmId).CurrentState);
            }
        }

        // RestoreVMOperation given the subscription, the VM config and the connection: the config of that subscription
        // is read back from the vCenter's VM and ends Created with the VM's unique id.
        [Fact]
        public void RestoreVMOperation_RestoresTheConfigOfTheGivenSubscription()
        {
            var factory = Factory();
            const string url = "https://127.0.0.1:18704/sdk";
            var inventory = VimInventory.For(url);
            var made = inventory.Add(new VirtualMachine { Name = "vc-restored01" }, inventory.Add(new Datacenter { Name = "DC-restore" }, null).VmFolder);
            int vmId, connectionId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                connectionId = AddTenantOfVCenter(repo, url, "DC-restore", null);
                var vm = AddVM(repo, "vc-restored01", connectionId, null);
                // Starting in Error makes the final Created state proof that the restore changed
                // the config.
                vm.CurrentState = ResourceConfigState.Error;
                repo.SaveChanges();
                vmId = vm.Id;
            }

            // RefObjId carries the connection's ID, and the config and subscription are named
            // explicitly.
            var result = new RestoreVMOperation(factory, new JsonParameters { { "SubscriptionId", "sub-vc" }, { "VMConfigId", vmId.ToString() }, { "RefObjId", connectionId.ToString() } }).Execute();

            Assert.Equal(OperationResultStatus.CompletedWithSuccess, result.ResultStatus);
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var vm = repo.VMConfigDatas.Single(v => v.Id == vmId);
                Assert.Equal(ResourceConfigState.Created, vm.CurrentState);
                Assert.Equal("127.0.0.1:VirtualMachine:" + made.MoRef.Value, vm.UniqueId);
            }
        }

        // A bulk deploy (BulkVMsDeployOperation) whose caller sends the template's password encrypted: the password is checked
        // for its use in PowerShell as it will be used, decrypted, as a password sent plainly is.
        [Fact]
        public void BulkVMsDeploy_ChecksAnEncryptedPasswordOnceDecrypted()
        {
            var factory = Factory();
            const string url = "https://127.0.0.1:18703/sdk";
            VimInventory.For(url).Add(new Datacenter { Name = "DC-bulk" }, null);
            string templateId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var connectionId = AddTenantOfVCenter(repo, url, "DC-bulk", null);
                // Provisioning is enabled on the connection and the subscription is linked to it,
                // so the bulk deploy can use this connection for sub-vc.
                repo.PlatformConnections.Single(c => c.ConnectionId == connectionId).IsEnabledForProvisioning = true;
                repo.AddSubscriptionConnection("sub-vc", new ConnectionBasicInfo { ConnectionId = connectionId, ConnectionName = "vc-DC-bulk", ConnectionType = ConnectionTypeEnum.VCenter });
                var form = new ParamDef("Windows");
                form.Sections.Add(new Section { Title = "Basic" });
                // AdminPassword is declared as a secure-string parameter in the template's form,
                // so its value goes through the password check.
                form.Sections[0].Categories.Add(new Category { CategoryName = "Basic", Parameters = { new Parameter(true) { Name = "AdminPassword", Type = Parameter.SecureStringType } } });
                var template = new VMTemplateDefData { Name = "win-tmpl", DisplayName = "Windows", IsEnabled = true, Platform = OSPlatform.Windows, ConnectionType = ConnectionTypeEnum.VCenter,
                    TemplateParamDefString = SelbeLix.WAP.VConnect.ApiClient.DataContracts.ParamDefHelper.GetJson(form), Connection = new VSphereConnectionData { ConnectionName = "vc-bulk", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow } };
                repo.VMTemplateDefs.Add(template);
                repo.AddComputeInstance(new ComputeInstanceInput { Name = "Medium-bulk", Category = SelbeLix.WAP.VConnect.Api.Service.ObjectCategoryNames.RealTimeCI, CPUCores = 2, MemoryMB = 4096, IsEnabled = true });
                repo.SaveChanges();
                templateId = template.VMTemplateId.ToString();
            }

            // The password is encrypted with the deployment description, and
            // IsSecureParamsEncrypted tells the operation to decrypt it before checking it.
            var op = new BulkVMsDeployOperation(factory, new JsonParameters { { "AdminPassword", DataProtector.Protect("Pa55;word", VConnectConstants.VMDeploymentEncryptionDesc) } })
            {
                // VmTemplateName is given the template's ID in string form, and one VM is
                // requested.
                SubscriptionId = "sub-vc", UserName = "tenant@example.test", VmTemplateName = templateId, ComputeInstanceSize = "Medium-bulk", VmName = "vc-bulk", VmsCount = 1, IsSecureParamsEncrypted = true
            };

            // The test expects the operation to throw SelbeLixOpError with a message naming the
            // AdminPassword field, that is, the check rejects the decrypted value.
            var error = Assert.ThrowsAny<SelbeLixOpError>(() => op.Execute());
            Assert.Contains("Field: AdminPassword", error.Message);
        }
    }
}
