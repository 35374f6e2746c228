using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.Platforms.Azure;
using SelbeLix.WAP.VConnect.Platforms.Azure.CodedOperationTemplates;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Xunit;

namespace SelbeLix.Tests
{
	/// <summary>
	/// The Azure VM platform (core/WAP/VConnect/Platforms/Azure, with AzureConnectionProvider) against the Azure management and sign-in stand-ins, own database
	/// selbelix_test_azure_platform. Each test signs in with its own application (the sign-in stand-in keeps the
	/// first secret per tenant and application) and its own Azure subscription.
	/// </summary>
	public class AzurePlatformTests : IDisposable
	{
		static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_azure_platform", "selbelix", "selbelix");

		// The VM template's ARM template goes again with each test: the admin's template list (VConnectTenantAzureApiTests) reads
		// the same folder under Windows' spelling, ARMTemplates, which Mono's MONO_IOMAP maps onto this one.
		public void Dispose()
		{
			var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ArmTemplates");
			if (Directory.Exists(folder)) Directory.Delete(folder, true);
		}

		[Fact]
		public void VmTemplateBuildsTheArmStepsForItsResourceGroup()
		{
			var template = new DeployAzureVMTemplate("web01", 5, 7, 42, "sub-1", "user@example.test", "rg-tenant", 9, "westeurope", true, null, true);

			var data = template.GetDeploymentData();
			var steps = OperationTemplate.Load(data.OperationTemplateJson).Operations;

			Assert.Equal("Azure-DeployVM-web01-42", data.DeploymentName);
			Assert.Equal("42", data.ResourceId);
			Assert.Equal("rg-tenant", data.InputParameters["ResourceGroupName"]);
			Assert.Equal(new[] { "CreateAzureResourceGroupOp", "ValidateArmTemplateOp", "DeployArmTemplateOp", "FinishCreateArmVmOp" },
				steps.Select(s => s.Name).ToArray());
			Assert.All(steps.Take(3), s => Assert.Equal("westeurope", s.Params["Location"].ToString()));
			Assert.Equal(2, steps[3].MaxRetryAttempts);
		}

		// The VM template's ARM template (bin/ArmTemplates/<template name>.json): a NIC tagged with its VM, and the VM.
		const string ArmTemplateJson = @"{
  ""$schema"": ""https://schema.management.azure.com/schemas/2015-01-01/deploymentTemplate.json#"",
  ""contentVersion"": ""1.0.0.0"",
  ""parameters"": {
    ""vmName"": { ""type"": ""string"" },
    ""NetworkName"": { ""type"": ""string"", ""defaultValue"": ""vnet-az"" },
    ""subnetName"": { ""type"": ""string"", ""defaultValue"": """" },
    ""networkResourceGroup"": { ""type"": ""string"", ""defaultValue"": """" },
    ""networkSecurityGroupName"": { ""type"": ""string"", ""defaultValue"": """" }
  },
  ""resources"": [
    { ""type"": ""Microsoft.Network/networkInterfaces"", ""name"": ""az-nic"", ""location"": ""westeurope"", ""tags"": { ""associatedVM"": ""[parameters('vmName')]"" },
      ""properties"": { ""ipConfigurations"": [ { ""name"": ""ipconfig1"", ""properties"": { ""privateIPAllocationMethod"": ""Dynamic"" } } ] } },
    { ""type"": ""Microsoft.Compute/virtualMachines"", ""name"": ""[parameters('vmName')]"", ""location"": ""westeurope"",
      ""properties"": {
        ""hardwareProfile"": { ""vmSize"": ""Standard_A1"" },
        ""storageProfile"": { ""osDisk"": { ""name"": ""osdisk"", ""vhd"": { ""uri"": ""https://vhds.blob.core.windows.net/vhds/osdisk.vhd"" } } },
        ""networkProfile"": { ""networkInterfaces"": [ { ""id"": ""[resourceId('Microsoft.Network/networkInterfaces', 'az-nic')]"" } ] } } }
  ]
}";

		// An Azure connection (its own application and Azure subscription), subscription sub-az on it, a VM template
		// with its ARM template file, the Standard_A1 size; returns the connection and the VM config input.
		static CreateVMConfigInput AddAzureSubscription(VConnectDataContext repo, string applicationId, string vmName, out PlatformConnectionData connection)
		{
			connection = new PlatformConnectionData { ConnectionName = "az-lab", ConnectionType = ConnectionTypeEnum.Azure, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
			foreach (var p in new[] { ("SubscriptionGuid", Guid.NewGuid().ToString()), ("AADApplicationId", applicationId), ("AADApplicationPassword", "s3cret"),
				("AADSubscriptionTenantId", "7d2b6a2e-0000-4000-8000-00000000a2ea"), ("DefaultLocation", "westeurope") })
				connection.SetCustomProperty(p.Item1, p.Item2);
			repo.PlatformConnections.Add(connection);
			repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-az", SubscriptionName = "Az", AdminId = "erin@example.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
			// The schema keys template definitions to the (vCenter) connections table.
			var template = new VMTemplateDefData { Name = "az-ubuntu", DisplayName = "Ubuntu", IsEnabled = true,
				Connection = new VSphereConnectionData { ConnectionName = "az-lab", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow } };
			repo.VMTemplateDefs.Add(template);
			repo.SaveChanges();
			repo.AddSubscriptionConnection("sub-az", new ConnectionBasicInfo { ConnectionId = connection.ConnectionId, ConnectionName = connection.ConnectionName, ConnectionType = ConnectionTypeEnum.Azure });
			var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Standard_A1", Category = "General", CPUCores = 1, MemoryMB = 1792, IsEnabled = true });
			var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ArmTemplates");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, template.Name + ".json"), ArmTemplateJson);
			return new CreateVMConfigInput { VMName = vmName, VMTemplateId = template.VMTemplateId, ComputeInstanceId = size.Id, ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.Azure, TemplateParamValues = new ParameterValues() };
		}

		[Fact]
		public void DeployThroughTheCodedTemplateCreatesTheVm()
		{
			var factory = VConnectTestDatabase.Create(DbSetting);
			int vmId;
			long deploymentId;
			AzureConnectionProvider provider;
			using (var repo = (VConnectDataContext)factory.Create())
			{
				var input = AddAzureSubscription(repo, "c0ffee00-0000-4000-8000-0000000000d1", "az-app01", out var connection);
				provider = new AzureConnectionProvider(connection, factory, factory, false);
				// The tenant's network, made as AzureNetworksService makes it (its resource group is the subscription's in the location).
				var network = new AzureNetworkInfo { Name = "vnet-az", AddressSpace = "10.0.0.0/16", SubnetName = "default", Subnets = "10.0.0.0/24", WAPSubscriptionId = "sub-az", WAPUserId = "erin@example.test", ResourceGroupName = "sub-az-westeurope" };
				Assert.True(provider.ArmHelper.CreateOrUpdateNetwork(network, "westeurope", new Dictionary<string, string>()).Result.IsSuccess);
				var vm = repo.AddVMConfig("sub-az", input, null, "erin@example.test");
				vmId = vm.Id;
				var deploy = new DeployAzureVMTemplate(vm.VMName, vm.VMTemplateId.Value, vm.ConnectionId, vm.Id, "sub-az", "erin@example.test", provider.GetTenantResourceGroupName("sub-az"), 0, "westeurope", true, null, true);
				var queued = repo.AddDeployment(new DeploymentData(deploy.GetDeploymentData()));
				repo.SaveChanges();
				deploymentId = queued.DeploymentId;
			}

			VConnectTestDatabase.RunDeployment(factory, deploymentId);

			var azureVm = provider.GetVirtualMachineByVmUniqueId("sub-az", null, "erin@example.test", vmId, null).Result;
			Assert.Equal("az-app01", azureVm.VMName);
			using (var repo = (VConnectDataContext)factory.Create())
			{
				var vm = repo.GetVMConfig("sub-az", vmId);
				Assert.Equal(ResourceConfigState.Created, vm.CurrentState);
				Assert.Single(repo.RawUsages.Where(u => u.VMConfigId == vmId && u.UsageEndTime == null).ToList());
			}
		}

		// The second case: a VM on managed disks, whose disks have no VHD URI.
		[Theory]
		[InlineData("c0ffee00-0000-4000-8000-0000000000d2", false)]
		[InlineData("c0ffee00-0000-4000-8000-0000000000d4", true)]
		public void DeleteThroughTheProviderRemovesTheVm(string applicationId, bool managedDisks)
		{
			var factory = VConnectTestDatabase.Create(DbSetting);
			PlatformConnectionData connection;
			int vmId;
			AzureConnectionProvider provider;
			string rg;
			using (var repo = (VConnectDataContext)factory.Create())
			{
				var input = AddAzureSubscription(repo, applicationId, "az-web01", out connection);
				provider = new AzureConnectionProvider(connection, factory, factory, false);
				rg = provider.GetTenantResourceGroupName("sub-az");
				// The VM as a deployment of its ARM template left it.
				Assert.NotNull(provider.ArmHelper.CreateResourceGroup(rg, new Dictionary<string, string>(), "westeurope").Result);
				var parameters = "{\"vmName\":{\"value\":\"az-web01\"}}";
				var armTemplate = managedDisks ? ArmTemplateJson.Replace(@"""vhd"": { ""uri"": ""https://vhds.blob.core.windows.net/vhds/osdisk.vhd"" }", @"""managedDisk"": { ""storageAccountType"": ""Standard_LRS"" }") : ArmTemplateJson;
				Assert.Equal("Succeeded", provider.ArmHelper.CreateTemplateDeploymentJson(armTemplate, parameters, rg, "az-web01").Result.Deployment.Properties.ProvisioningState);
				var vm = (VMConfigData)repo.AddVMConfig("sub-az", input, null, "admin");
				vm.CurrentState = ResourceConfigState.Created;
				vm.OperationStatus = ResourceConfigOperationStatus.Success;
				repo.SaveChanges();
				vmId = vm.Id;
			}

			provider.DeleteVMConfig("sub-az", "admin@example.test", new DeleteVMConfigInput { SubscriptionId = "sub-az", VmConfigDataId = vmId });

			long deploymentId;
			using (var repo = (VConnectDataContext)factory.Create()) deploymentId = repo.Deployments.Single().DeploymentId;
			VConnectTestDatabase.RunDeployment(factory, deploymentId);
			Assert.Null(provider.GetVirtualMachineByVmUniqueId("sub-az", null, "admin@example.test", vmId, null).Result);
			Assert.Empty(provider.ArmHelper.GetResourcesTask(rg).Result.Resources);
			using (var repo = (VConnectDataContext)factory.Create())
				Assert.Equal(ResourceConfigState.Deleted, repo.GetVMConfig("sub-az", vmId).CurrentState);
		}

		// The stand-in's size catalogue does not list the VM's size.
		[Fact]
		public void DiscoveryRecordsAVmOfASizeNotListed()
		{
			var factory = VConnectTestDatabase.Create(DbSetting);
			int connectionId;
			long jobId;
			using (var repo = (VConnectDataContext)factory.Create())
			{
				AddAzureSubscription(repo, "c0ffee00-0000-4000-8000-0000000000d5", "az-found01", out var connection);
				var arm = new AzureConnectionProvider(connection, factory, factory, false).ArmHelper;
				Assert.NotNull(arm.CreateResourceGroup("rg-found", new Dictionary<string, string>(), "westeurope").Result);
				Assert.Equal("Succeeded", arm.CreateTemplateDeploymentJson(ArmTemplateJson, "{\"vmName\":{\"value\":\"az-found01\"}}", "rg-found", "az-found01").Result.Deployment.Properties.ProvisioningState);
				var job = new DiscoveryJobData { CreatedDate = DateTime.UtcNow, SubmittedByUser = "admin" };
				repo.DiscoveryJobs.Add(job);
				repo.SaveChanges();
				connectionId = connection.ConnectionId;
				jobId = job.Id;
			}

			var result = new DiscoverAzureVMsOp(factory, new JsonParameters { { "PlatformConnectionId", connectionId.ToString() }, { "DiscoveryJobId", jobId.ToString() } }).Execute();

			Assert.Equal(OperationResultStatus.CompletedWithSuccess, result.ResultStatus);
			using (var repo = (VConnectDataContext)factory.Create())
				Assert.Equal("az-found01", Assert.Single(repo.DiscoveredResources.Where(r => r.DiscoveryJobId == jobId).ToList()).ResourceName);
		}

		// The force-delete job (AzureForceDeleteVMLongRunningJob), whose delete call throws (the helper takes no "DELETE"
		// power operation): the job is marked failed and nothing escapes its async void method (which would be posted to
		// the context, and with none would end the process).
		[Fact]
		public void ForceDeleteJob_WhoseDeleteThrows_IsMarkedFailed()
		{
			var vm = new VMConfigData { SubscriptionId = "sub-az", VMName = "az-gone01" };
			vm.SetCustomProperty("AZresourceGroup", "rg-gone");
			var arm = new ArmHelper("c0ffee00-0000-4000-8000-0000000000d6", "s3cret", Guid.NewGuid().ToString(), "7d2b6a2e-0000-4000-8000-00000000a2ea");
			var job = new SelbeLix.WAP.VConnect.Api.Service.LongRunning.AzureForceDeleteVMLongRunningJob(null, "sub-az", vm, null, arm, new DeleteVMConfigInput(), "rg-gone");
			VConnectBackupTests.FailsAndIsMarkedFailed(job, "Failed to delete VM(az-gone01).");
		}

		[Fact]
		public void ConnectionAddedThroughTheApi_UpdateWithAnotherSecretIsRefusedAndNothingStored()
		{
			// The program's schema: the add also stores the connection's network template, which holds its connection id.
			var factory = VConnectTestDatabase.Create(DbSetting, true);
			var connection = new AzureConnection { ConnectionName = "az-added", SubscriptionGuid = Guid.NewGuid().ToString(), AADApplicationId = "c0ffee00-0000-4000-8000-0000000000d3",
				AADApplicationPassword = "s3cret", AADSubscriptionTenantId = "7d2b6a2e-0000-4000-8000-00000000a2ea", DefaultLocation = "westeurope" };
			using (VConnectApiHost.UseDatabase(DbSetting))
			using (var client = VConnectApiHost.Client())
			{
				// The add signs in (the application's first sign-in, with its secret), lists the location's VM sizes and
				// finds the Azure operation template files beside the program before it stores the connection.
				var added = client.PostAsJsonAsync("test/AzureConnections/Add", connection).Result;
				Assert.True(added.IsSuccessStatusCode, added.Content?.ReadAsStringAsync().Result);
				using (var repo = (VConnectDataContext)factory.Create())
				{
					connection.ConnectionId = repo.PlatformConnections.Single(c => c.ConnectionName == "az-added").ConnectionId;
					Assert.Equal(UITemplateType.NetworkTemplate, repo.VMTemplateDefs.Single(t => t.ConnectionId == connection.ConnectionId).TemplateType);
				}

				// The update's check signs in again before anything is written.
				connection.AADApplicationPassword = "not-the-secret";
				var refused = client.PutAsJsonAsync("test/AzureConnections/Update", connection).Result;
				Assert.False(refused.IsSuccessStatusCode);
				Assert.Contains("AdalServiceException", refused.Content.ReadAsStringAsync().Result);
			}
			using (var repo = (VConnectDataContext)factory.Create())
				Assert.Equal("s3cret", new AzureConnection(repo.GetPlatformConnection(connection.ConnectionId)).AADApplicationPassword);
		}
	}
}
