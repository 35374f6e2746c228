using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using System.Net;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.SpfService;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Service.SpfVmCloud;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud;
using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.CodedOperationTemplates;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Xunit;
using Admin = SelbeLix.WAP.SpfClient.SpfAdmin;

namespace SelbeLix.Tests
{
	/// <summary>
	/// The SPF/VMM platform (SpfVmCloudConnectionProvider over the SPF client) against the
	/// SPF stand-in (stubs/Microsoft.Data.Services.Client, which keeps the account that set the
	/// service up); vConnect database selbelix_test_spf_platform.
	/// </summary>
	public class SpfPlatformTests
	{
		/// <summary>
		/// Every test uses this one database on localhost, and Factory builds its schema once per
		/// process.
		/// </summary>
		static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_spf_platform", "selbelix", "selbelix");
		/// <summary>
		/// Set after the first creation so that later Factory calls reuse the existing database.
		/// </summary>
		static bool _created;

		/// <summary>
		/// Points Entity Framework at PostgreSQL on every call, so it must run before any context
		/// is created. The warning about the obsolete setter is silenced around the assignment.
		/// </summary>
		static VConnectRepositoryFactory Factory()
		{
#pragma warning disable 618
			Database.DefaultConnectionFactory = new EntityFramework.PostgreSQL.PgConnectionFactory();
#pragma warning restore 618
			var factory = new VConnectRepositoryFactory(DbSetting);
			if (!_created)
			{
				VConnectTestDatabase.Create(DbSetting);
				_created = true;
			}
			return factory;
		}

		/// <summary>
		/// Stores an SpfVmCloud connection whose custom properties carry the server URL, account,
		/// password and stamp id. The cloud id is a fresh random Guid. The Guid in ConnectionName
		/// keeps names distinct across tests and repeated runs on the shared database.
		/// </summary>
		static PlatformConnectionData AddConnection(VConnectDataContext repo, string url, Guid stampId)
		{
			var connection = new PlatformConnectionData { ConnectionName = "spf-" + Guid.NewGuid().ToString("N"), ConnectionType = ConnectionTypeEnum.SpfVmCloud };
			connection.SetCustomProperty("SpfServerUrl", url);
			connection.SetCustomProperty("SpfUserName", "spfadmin");
			connection.SetCustomProperty("SpfPassword", "secret");
			connection.SetCustomProperty("VmmStampId", stampId.ToString());
			connection.SetCustomProperty("VmmCloudId", Guid.NewGuid().ToString());
			repo.PlatformConnections.Add(connection);
			repo.SaveChanges();
			return connection;
		}

		/// <summary>
		/// Creates a one-core, 2048 MB size and a VM config on the connection, then ties the config
		/// to the caller's VMM VM. It does this by setting UniqueId to that VM's id and saving
		/// again, because UniqueId is set after AddVMConfig returns.
		/// </summary>
		static VMConfigData AddVm(VConnectDataContext repo, string subscriptionId, int connectionId, Guid vmId)
		{
			var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Small-" + vmId.ToString("N"), Category = "General", CPUCores = 1, MemoryMB = 2048, IsEnabled = true });
			var vm = (VMConfigData)repo.AddVMConfig(subscriptionId, new CreateVMConfigInput { VMName = "app01", ComputeInstanceId = size.Id, ConnectionId = connectionId, ConnectionType = ConnectionTypeEnum.SpfVmCloud, TemplateParamValues = new ParameterValues() }, null, "admin");
			vm.UniqueId = vmId.ToString();
			repo.SaveChanges();
			return vm;
		}

		[Fact]
		public void DeleteTemplate_RunByTheDeploymentService_RemovesTheVmFromVmm()
		{
			var factory = Factory();
			// VMM served at the connection's URL itself (no SC2012R2 suffix), for admin and tenant calls alike.
			string url = "http://127.0.0.1:8090/" + Guid.NewGuid().ToString("N") + "/vmm";
			string subscriptionId = Guid.NewGuid().ToString();
			Guid stampId = Guid.NewGuid(), vmId = Guid.NewGuid();
			var vmm = new VMM(new Uri(url)) { Credentials = new NetworkCredential("spfadmin", "secret") };
			// Owner.RoleID is the subscription id, so the VM belongs to the tenant the delete runs
			// for.
			vmm.AddToVirtualMachines(new VirtualMachine { ID = vmId, StampId = stampId, Name = "app01", Status = "PowerOff", Owner = new UserAndRole { RoleID = Guid.Parse(subscriptionId) } });
			vmm.SaveChanges();

			int vmConfigId;
			var repository = new SqlOperationsRepository(factory);
			long deploymentId;
			using (var repo = (VConnectDataContext)factory.Create())
			{
				var connection = AddConnection(repo, url, stampId);
				vmConfigId = AddVm(repo, subscriptionId, connection.ConnectionId, vmId).Id;
				// The delete is queued as a deployment rather than called directly, so the
				// deployment service's path is what gets exercised.
				var template = new DeleteSpfVmTemplate("app01", 0, connection.ConnectionId, vmConfigId, subscriptionId, "tenant@example.test", null, true);
				deploymentId = repository.Add(template.GetDeploymentData()).DeploymentId;
			}

			// The asserts below rely on RunDeployment having finished the deployment.
			VConnectTestDatabase.RunDeployment(factory, deploymentId);

			// The VM must be gone from VMM, and its config must be marked Deleted with the delete
			// message.
			Assert.Empty(vmm.VirtualMachines.Where(v => v.ID == vmId).ToList());
			using (var repo = (VConnectDataContext)factory.Create())
			{
				var vm = repo.VMConfigDatas.Single(v => v.Id == vmConfigId);
				Assert.Equal(ResourceConfigState.Deleted, vm.CurrentState);
				Assert.StartsWith("Successfully initiated delete. VM Name:app01. Request Id:", vm.LastOperationMessage);
			}
		}

		[Fact]
		public void DeployTemplate_RunByTheDeploymentService_CreatesTheVmInVmm()
		{
			var factory = Factory();
			// On 127.0.0.1 the stand-in also answers HTTP on the URL's port, for the subnet scriptlet's VMM cmdlets.
			string url = "http://127.0.0.1:18771/" + Guid.NewGuid().ToString("N") + "/vmm";
			string subscriptionId = Guid.NewGuid().ToString();
			Guid stampId = Guid.NewGuid(), vmmTemplateId = Guid.NewGuid();
			// VMM holds a public Windows template on the stamp, a VM network with its subnet and the tenant's user
			// role; the new VM gets its id from the stand-in, and its job, completed at once, is found by the request id.
			var vmm = new VMM(new Uri(url)) { Credentials = new NetworkCredential("spfadmin", "secret") };
			// The SourceTemplateId parameter below points at this template on the same stamp.
			vmm.AddToVMTemplates(new VMTemplate { ID = vmmTemplateId, StampId = stampId, Name = "win2019", Accessibility = "Public", Enabled = true, IsCustomizable = true, OSType = "Windows" });
			var network = new VMNetwork { StampId = stampId, Name = "web", Enabled = true };
			vmm.AddToVMNetworks(network);
			// The user role's ID equals the subscription id, matching the tenant whose VM is
			// deployed.
			vmm.AddObject("UserRoles", new UserRole { ID = Guid.Parse(subscriptionId), Name = "tenant" });
			// Saved before the subnet is built, because the subnet reads network.ID.
			vmm.SaveChanges();
			var subnet = new VMSubnet { StampId = stampId, Name = "web-front", VMNetworkId = network.ID, VMNetworkName = "web" };
			vmm.AddToVMSubnets(subnet);
			vmm.SaveChanges();

			int vmConfigId;
			var repository = new SqlOperationsRepository(factory);
			long deploymentId;
			using (var repo = (VConnectDataContext)factory.Create())
			{
				var connection = AddConnection(repo, url, stampId);
				// The stamp's VMM server, which the scriptlet connects to, is the stand-in's address.
				connection.SetCustomProperty("VmmStampName", new Uri(url).Authority + new Uri(url).AbsolutePath);
				// Unlike the other tests, this one also stores a subscription row for the tenant.
				repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = subscriptionId, SubscriptionName = "Spf", AdminId = "tenant@example.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
				repo.SaveChanges();
				// Two cores here, which are later checked as the new VM's CPUCount.
				var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Small-" + Guid.NewGuid().ToString("N"), Category = "General", CPUCores = 2, MemoryMB = 2048, IsEnabled = true });
				var values = new ParameterValues();
				// The parameters name the VM, its VMM template and a password, plus the network
				// and subnet for adapter 1. The adapter asserts at the end check that network and
				// subnet.
				values.Values.Add(new SelbeLix.WAP.Common.ParamVal { Name = "VmName", Value = "spf-app01" });
				values.Values.Add(new SelbeLix.WAP.Common.ParamVal { Name = "SourceTemplateId", Value = vmmTemplateId.ToString() });
				values.Values.Add(new SelbeLix.WAP.Common.ParamVal { Name = "Password", Value = "P@ssw0rd" });
				values.Values.Add(new SelbeLix.WAP.Common.ParamVal { Name = "NetworkName1", Value = "web" });
				values.Values.Add(new SelbeLix.WAP.Common.ParamVal { Name = "SubnetName1", Value = "web-front" });
				var vm = (VMConfigData)repo.AddVMConfig(subscriptionId, new CreateVMConfigInput { VMName = "spf-app01", ComputeInstanceId = size.Id, ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.SpfVmCloud, TemplateParamValues = values }, null, "tenant@example.test");
				repo.SaveChanges();
				vmConfigId = vm.Id;
				var template = new DeploySpfVmTemplate("spf-app01", 0, connection.ConnectionId, vmConfigId, subscriptionId, "tenant@example.test", null, true);
				deploymentId = repository.Add(template.GetDeploymentData()).DeploymentId;
			}

			VConnectTestDatabase.RunDeployment(factory, deploymentId);
			// stampId is new to this test, so the single VM on it must be the one the deployment
			// created.
			var created = vmm.VirtualMachines.Where(v => v.StampId == stampId).ToList().Single();
			var adapter = vmm.VirtualNetworkAdapters.Where(a => a.VMId == created.ID).ToList().Single();
			using (var repo = (VConnectDataContext)factory.Create())
			{
				var vm = repo.VMConfigDatas.Single(v => v.Id == vmConfigId);
				Assert.Equal("spf-app01", created.Name);
				Assert.Equal((byte?)2, created.CPUCount);
				Assert.Equal(2048, created.Memory);
				// UniqueId holds the id that VMM gave the new VM.
				Assert.Equal(created.ID.ToString(), vm.UniqueId);
				Assert.Equal(ResourceConfigState.Created, vm.CurrentState);
				Assert.StartsWith("Success. Job 'Add VirtualMachine' Status: Completed.", vm.LastOperationMessage);
				// The next step's scriptlet put the VM's network adapter on the subnet through the VMM cmdlets.
				Assert.Equal(network.ID, adapter.VMNetworkId);
				Assert.Equal(subnet.ID, adapter.VMSubnetId);
			}
		}

		[Fact]
		public void ConnectionWithWrongCredentials_IsRefused()
		{
			// The SPF server at this address is set up by its admin account with one stamp and cloud.
			string url = "http://127.0.0.1:8090/" + Guid.NewGuid().ToString("N") + "/SC2012R2";
			Guid stampId = Guid.NewGuid(), cloudId = Guid.NewGuid();
			var admin = (CASpfClient)SpfClientFactory.GetSpfClient(url, "spfadmin", "secret");
			// The stamp is added through the admin endpoint and the cloud through VMM, so the
			// check below finds both.
			admin.GetAdmin().AddToStamps(new Admin.Stamp { ID = stampId, Name = "vmm01" });
			admin.GetAdmin().SaveChanges();
			admin.GetVmm().AddToClouds(new Cloud { ID = cloudId, StampId = stampId, Name = "Gold" });
			admin.GetVmm().SaveChanges();

			var right = new SpfVmCloudConnection { SpfServerUrl = url, SpfUserName = "spfadmin", SpfPassword = "secret" };
			var wrong = new SpfVmCloudConnection { SpfServerUrl = url, SpfUserName = "spfadmin", SpfPassword = "guess" };

			// Must not throw: with the right password, the check on the seeded stamp and cloud
			// passes.
			SpfClientFactory.GetSpfClient(right).IsVmmStampAndCloudExists(stampId, cloudId);
			// Only the password differs from the call above, so the refusal comes from the
			// credentials alone.
			var refused = Assert.Throws<SelbeLixOpError>(() => SpfClientFactory.GetSpfClient(wrong).IsVmmStampAndCloudExists(stampId, cloudId));
			Assert.Equal("Unable to access server. Invalid credentials.", refused.Message);
		}

		[Fact]
		public void PowerOn_SubmitsTheVmmJob_AndRecordsItOnTheVm()
		{
			var factory = Factory();
			string url = "http://127.0.0.1:8090/" + Guid.NewGuid().ToString("N") + "/SC2012R2";
			string subscriptionId = Guid.NewGuid().ToString();
			Guid stampId = Guid.NewGuid(), vmId = Guid.NewGuid();
			// The tenant's VMM endpoint holds its VM, powered off.
			var tenantVmm = new VMM(new Uri(url + "/VMM/" + subscriptionId + "/Microsoft.Management.Odata.svc")) { Credentials = new NetworkCredential("spfadmin", "secret") };
			var spfVm = new VirtualMachine { ID = vmId, StampId = stampId, Name = "app01", Status = "PowerOff" };
			tenantVmm.AddToVirtualMachines(spfVm);
			tenantVmm.SaveChanges();

			PlatformConnectionData connection;
			int vmConfigId;
			using (var repo = (VConnectDataContext)factory.Create())
			{
				connection = AddConnection(repo, url, stampId);
				vmConfigId = AddVm(repo, subscriptionId, connection.ConnectionId, vmId).Id;
			}

			// The provider is used directly here rather than through a deployment.
			var provider = new SpfVmCloudConnectionProvider(connection, factory, factory, false);
			// .Result blocks until the power operation's task completes.
			var result = provider.VMPowerOperation(subscriptionId, "tenant@example.test", new VMOperationInput { VMConfigId = vmConfigId, VMName = "app01", Operation = "on" }).Result;

			// result.Message is shown if the operation reports failure.
			Assert.True(result.IsSuccess, result.Message);
			// The tenant operation "on" must reach VMM as the operation Start.
			Assert.Equal("Start", spfVm.Operation);
			using (var repo = (VConnectDataContext)factory.Create())
			{
				Assert.StartsWith("on submitted on VM 'app01'. SPF job: ", repo.VMConfigDatas.Single(v => v.Id == vmConfigId).LastOperationMessage);
				// This subscription id is new, so its single call log comes from the power-on.
				// That log must carry the method name "on" and must not be marked as an error.
				var call = repo.CallLogs.Single(c => c.SubscriptionId == subscriptionId);
				Assert.Equal("on", call.CallingMethodName);
				Assert.False(call.IsError);
			}
		}
	}
}
