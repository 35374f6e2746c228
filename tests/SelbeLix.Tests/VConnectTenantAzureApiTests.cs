using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using Microsoft.Azure.Management.Resources.Models;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // The tenant controller's Azure actions (TenantController.ArmTemplates/.ResourceTemplateEditAndDeploy/.ResourceTemplatesByScope/.AzureAndTemplateAsync/.AzureAndStorageUnits/.AzureAndAwsDisks), AzureConnectionsController and
    // AdminAzureController through Web API's pipeline, signed in through the ADAL stand-in to the in-memory Resource Manager
    // stand-in; own database selbelix_test_vconnect_tenant_azure.
    public class VConnectTenantAzureApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_tenant_azure", "selbelix", "selbelix");

        [Fact]
        public void DeleteAzureResource_IsRefusedThroughAnotherTenantsSubscriptionConnection()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            StoreAzureConnection(factory, "sub-owner", out var subscriptionConnectionId);
            using (VConnectApiHost.UseDatabase(DbSetting))
            using (var client = Client())
            {
                var resource = new AzureResourceOut { SubscriptionConnectionId = subscriptionConnectionId, ResourceGroup = "sub-owner-rg", ResourceName = "vm1", ResourceType = AzureServiceType.VirtualMachine };
                var response = client.PostAsJsonAsync("test/Tenant/DeleteAzureResourceAsync?subscriptionConnectionId=sub-other", resource).Result;
                Assert.False(response.IsSuccessStatusCode);
                // The connection lookup by tenant and id finds no row: nothing is sent to Azure.
                Assert.Contains("Sequence contains no elements", response.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void AzureConnection_NetworksConfiguredAndListed()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            int connectionId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var stored = new PlatformConnectionData { ConnectionName = "az-conn", ConnectionType = ConnectionTypeEnum.Azure, IsEnabledForProvisioning = true, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                stored.SetCustomProperty("SubscriptionGuid", Guid.NewGuid().ToString());
                stored.SetCustomProperty("DefaultLocation", "westeurope");
                repo.PlatformConnections.Add(stored);
                repo.SaveChanges();
                connectionId = stored.ConnectionId;
            }
            using (VConnectApiHost.UseDatabase(DbSetting))
            using (var client = Client())
            {
                var input = new AzureNetworksInfo
                {
                    ConnectionId = connectionId,
                    ConnectionType = ConnectionTypeEnum.Azure,
                    Networks = new List<AzureNetworkInfo> { new AzureNetworkInfo { Name = "vnet-front", AddressSpace = "10.1.0.0/16", Subnets = "10.1.0.0/24", SubnetName = "default", Location = "westeurope" } },
                    AvailableNetworks = new List<string> { "vnet-front" }
                };
                var configured = client.PutAsJsonAsync("test/AzureConnections/ConfigureAzureConnectionNetworks", input).Result;
                Assert.True(configured.IsSuccessStatusCode, configured.Content.ReadAsStringAsync().Result);

                var listed = client.GetAsync("test/AzureConnections/GetConfiguredAzureConnectionsNetworks?connectionId=" + connectionId).Result;
                Assert.True(listed.IsSuccessStatusCode, listed.Content.ReadAsStringAsync().Result);
                var network = Assert.Single(listed.Content.ReadAsAsync<List<AzureNetworkInfo>>().Result);
                Assert.Equal("vnet-front", network.Name);
                Assert.Equal("10.1.0.0/16", network.AddressSpace);
            }
        }

        [Fact]
        public void UpdateArmTemplate_StoresTemplateWithItsParameterDefinition()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            long templateId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var template = repo.AddResourceTemplate("web", "{}", ResourceTemplateType.AzureResourceManager, "owner@example.test", null, "sub-arm", ResourceTemplateScopeType.Private);
                repo.SaveChanges();
                templateId = template.Id;
            }
            using (VConnectApiHost.UseDatabase(DbSetting))
            using (var client = Client())
            {
                const string json = "{\"$schema\":\"https://schema.management.azure.com/schemas/2015-01-01/deploymentTemplate.json#\",\"contentVersion\":\"1.0.0.0\",\"parameters\":{\"vmName\":{\"type\":\"string\",\"defaultValue\":\"vm1\"}},\"resources\":[]}";
                var input = new ArmTemplateInput { Name = "web-v2", TemplateJson = json };
                var response = client.PostAsJsonAsync("test/Tenant/UpdateArmTemplate?subscriptionId=sub-arm&templateId=" + templateId, input).Result;
                Assert.True(response.IsSuccessStatusCode, response.Content?.ReadAsStringAsync().Result);
            }
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var stored = repo.ResourceTemplates.Single(t => t.Id == templateId);
                Assert.Equal("web-v2", stored.Name);
                Assert.Contains("vmName", stored.TemplateParametersJson);
            }
        }

        static readonly ConnectedUserInfo Owner = new ConnectedUserInfo("owner@example.test", new[] { "Tenant" });

        // A tenant subscription with its own Azure connection (a fresh Azure subscription in the ARM stand-in).
        static AzureConnection StoreAzureConnection(SelbeLix.WAP.VConnect.Common.VConnectRepositoryFactory factory, string subscriptionId) => StoreAzureConnection(factory, subscriptionId, out _);

        // ... and the tenant's subscription connection to it.
        static AzureConnection StoreAzureConnection(SelbeLix.WAP.VConnect.Common.VConnectRepositoryFactory factory, string subscriptionId, out int subscriptionConnectionId)
        {
            using (var repo = (VConnectDataContext)factory.Create())
            {
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = subscriptionId, SubscriptionName = subscriptionId, AdminId = Owner.UserId, CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow });
                var stored = new PlatformConnectionData { ConnectionName = "az-" + subscriptionId, ConnectionType = ConnectionTypeEnum.Azure, Scope = ConnectionScope.TenantSubscription, ScopeId = subscriptionId, IsEnabledForProvisioning = true, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                stored.SetCustomProperty("SubscriptionGuid", Guid.NewGuid().ToString());
                stored.SetCustomProperty("AADApplicationId", "app-" + subscriptionId);
                stored.SetCustomProperty("AADApplicationPassword", "secret");
                stored.SetCustomProperty("AADSubscriptionTenantId", "tenant.example.test");
                stored.SetCustomProperty("DefaultLocation", "westeurope");
                repo.PlatformConnections.Add(stored);
                repo.SaveChanges();
                var subscriptionConnection = new SubscriptionConnectionsData { SubscriptionId = subscriptionId, ConnectionId = stored.ConnectionId, ConnectionName = stored.ConnectionName, ConnectionType = ConnectionTypeEnum.Azure, CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow };
                repo.SubscriptionConnections.Add(subscriptionConnection);
                repo.SaveChanges();
                subscriptionConnectionId = subscriptionConnection.Id;
                return new AzureConnection(stored);
            }
        }

        static string CreateGroupUri(string name, string subscriptionId, long resourceGroupId) =>
            $"test/Tenant/CreateAzureResourceGroup?resourceGroupName={name}&location=westeurope&tenantStates={subscriptionId}&tenantType={Owner.UserId}&userId={resourceGroupId}";

        [Fact]
        public void AzureResourceGroup_CreatedWithTheTenantsTags_ListingStopsAtTheLicence()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            var azure = StoreAzureConnection(factory, "sub-rg");
            using (VConnectApiHost.UseDatabase(DbSetting, Owner))
            using (var client = Client())
            {
                var created = Read<ResourceGroupExtended>(client.PostAsJsonAsync(CreateGroupUri("rg-web", "sub-rg", 7), azure).Result);
                Assert.Equal("westeurope", created.Location);
                // Asked again, the group is found in Azure and handed back as it stands.
                var found = Read<ResourceGroupExtended>(client.PostAsJsonAsync(CreateGroupUri("rg-web", "sub-rg", 8), azure).Result);
                Assert.Equal(created.Id, found.Id);
                Assert.Equal("sub-rg", found.Tags["WAPSubscriptionId"]);
                Assert.Equal("7", found.Tags["WAPResourceGroupId"]);

                var listed = client.PostAsync("test/Tenant/GetAzureResourceGroups?connectionId=sub-rg&subscriptionId=1&platformSpecifier=0", null).Result;
                Assert.False(listed.IsSuccessStatusCode);
                Assert.Contains("No valid product licence is activated.", listed.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void ArmTemplate_DeployedIntoTheTenantsResourceGroup_ByTheDeploymentService()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            var azure = StoreAzureConnection(factory, "sub-deploy");
            long resourceGroupId, templateId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var group = new ResourceGroupData { SubscriptionId = "sub-deploy", Name = "rg-deploy", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                repo.ResourceGroups.Add(group);
                const string json = "{\"$schema\":\"https://schema.management.azure.com/schemas/2015-01-01/deploymentTemplate.json#\",\"contentVersion\":\"1.0.0.0\","
                    + "\"parameters\":{\"vnetName\":{\"type\":\"string\",\"defaultValue\":\"vnet-default\"}},\"resources\":[{\"type\":\"Microsoft.Network/virtualNetworks\",\"name\":\"[parameters('vnetName')]\",\"apiVersion\":\"2016-09-01\","
                    + "\"location\":\"westeurope\",\"properties\":{\"addressSpace\":{\"addressPrefixes\":[\"10.2.0.0/16\"]},\"subnets\":[{\"name\":\"front\",\"properties\":{\"addressPrefix\":\"10.2.1.0/24\"}}]}}]}";
                var template = repo.AddResourceTemplate("vnet", json, ResourceTemplateType.AzureResourceManager, Owner.UserId, null, "sub-deploy", ResourceTemplateScopeType.Tenant);
                repo.SaveChanges();
                resourceGroupId = group.Id;
                templateId = template.Id;
            }
            using (VConnectApiHost.UseDatabase(DbSetting, Owner))
            using (var client = Client())
            {
                Read<ResourceGroupExtended>(client.PostAsJsonAsync(CreateGroupUri("rg-deploy", "sub-deploy", resourceGroupId), azure).Result);
                // The tenant's values for the template's parameters, as the deploy dialog sends them.
                var input = new DeployResourceTemplateInput { ResourceTemplateId = templateId, TemplateParameters = new ParametersList { new Parameter { Name = "vnetName", Type = "String", DefaultValue = "vnet-app" } } };
                var started = Read<DeploymentInfoOut>(client.PostAsJsonAsync($"test/Tenant/DeployArmTemplate?subscriptionId=sub-deploy&connectionId={azure.ConnectionId}&resourceGroupId={resourceGroupId}&azureResourceGroupLocation=&deploymentName=web-deploy", input).Result);

                var deployment = VConnectTestDatabase.RunDeployment(factory, started.DeploymentId);
                Assert.Equal("rg-deploy", deployment.InputParameters["ResourceGroupName"]);

                var networks = Read<List<AzureNetworkInfo>>(client.GetAsync("test/AzureConnections/AzureConnectionNetworks?connectionId=" + azure.ConnectionId).Result);
                var network = Assert.Single(networks);
                Assert.Equal("vnet-app", network.Name);
                Assert.Equal("10.2.1.0/24", network.Subnets);
            }
        }

        [Fact]
        public void AzureResourceGroup_DeleteStopsAtTheLicence()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            var azure = StoreAzureConnection(factory, "sub-delete", out var subscriptionConnectionId);
            using (VConnectApiHost.UseDatabase(DbSetting, Owner))
            using (var client = Client())
            {
                Read<ResourceGroupExtended>(client.PostAsJsonAsync(CreateGroupUri("rg-old", "sub-delete", 3), azure).Result);
                var deleted = client.DeleteAsync("test/Tenant/DeleteAzureResourceGroup?connectionId=sub-delete&tenantId=1&platformSpecifier=" + subscriptionConnectionId + "&resourceGroupName=rg-old").Result;
                Assert.False(deleted.IsSuccessStatusCode);
                Assert.Contains("No valid product licence is activated.", deleted.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void AzureResource_CreatedAndDeletedThroughTheTenantsSubscriptionConnection()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            var azure = StoreAzureConnection(factory, "sub-res", out var subscriptionConnectionId);
            // The tenant's second Azure connection, another Azure subscription without the group: the resource goes through the one named.
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var second = new PlatformConnectionData { ConnectionName = "az-sub-res-2", ConnectionType = ConnectionTypeEnum.Azure, Scope = ConnectionScope.TenantSubscription, ScopeId = "sub-res", IsEnabledForProvisioning = true, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                second.SetCustomProperty("SubscriptionGuid", Guid.NewGuid().ToString());
                second.SetCustomProperty("AADApplicationId", azure.AADApplicationId);
                second.SetCustomProperty("AADApplicationPassword", azure.AADApplicationPassword);
                second.SetCustomProperty("AADSubscriptionTenantId", azure.AADSubscriptionTenantId);
                second.SetCustomProperty("DefaultLocation", azure.DefaultLocation);
                repo.PlatformConnections.Add(second);
                repo.SaveChanges();
                repo.SubscriptionConnections.Add(new SubscriptionConnectionsData { SubscriptionId = "sub-res", ConnectionId = second.ConnectionId, ConnectionName = second.ConnectionName, ConnectionType = ConnectionTypeEnum.Azure, CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow });
                repo.SaveChanges();
            }
            using (VConnectApiHost.UseDatabase(DbSetting, Owner))
            using (var client = Client())
            {
                // The resource's location is read from the group's name (…-westeurope).
                Read<ResourceGroupExtended>(client.PostAsJsonAsync(CreateGroupUri("rg-res-westeurope", "sub-res", 4), azure).Result);
                var resource = new AzureResourceIn { Name = "ip-front", ResourceType = "Microsoft.Network/publicIPAddresses", ResourceGroup = "rg-res-westeurope" };
                var created = Read<OperationResultOut>(client.PostAsJsonAsync($"test/Tenant/CreateOrUpdateResources?subscriptionConnectionId={subscriptionConnectionId}&scopeId=sub-res", resource).Result);
                Assert.True(created.IsSuccess, created.ErrorMessage);

                var toDelete = new AzureResourceOut { SubscriptionConnectionId = subscriptionConnectionId, ResourceGroup = "rg-res-westeurope", ResourceName = "ip-front", ResourceType = "Microsoft.Network/publicIPAddresses" };
                var deleted = Read<OperationResultOut>(client.PostAsJsonAsync("test/Tenant/DeleteAzureResourceAsync?subscriptionConnectionId=sub-res", toDelete).Result);
                Assert.True(deleted.IsSuccess, deleted.ErrorMessage);
                Assert.Contains("'ip-front' was deleted", deleted.ErrorMessage);

                // Gone from Azure: a second delete is answered "not found".
                var again = client.PostAsJsonAsync("test/Tenant/DeleteAzureResourceAsync?subscriptionConnectionId=sub-res", toDelete).Result;
                Assert.False(again.IsSuccessStatusCode);
                Assert.Contains("was not found", again.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void AzureVirtualMachineImage_ReadThroughTheTenantsSubscriptionConnection()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            StoreAzureConnection(factory, "sub-img", out var subscriptionConnectionId);
            // Azure's image catalogue: one Ubuntu version in West Europe.
            Microsoft.Azure.Management.Compute.ComputeCatalogue.AddImage("westeurope", "Canonical", "UbuntuServer", "18.04-LTS",
                new Microsoft.Azure.Management.Compute.Models.VirtualMachineImage { Name = "18.04.202012", OsDiskImage = new Microsoft.Azure.Management.Compute.Models.OSDiskImage { OperatingSystem = Microsoft.Azure.Management.Compute.Models.OperatingSystemTypes.Linux } });
            using (VConnectApiHost.UseDatabase(DbSetting, Owner))
            using (var client = Client())
            {
                const string query = "&imageType=Linux&publisher=Canonical&offer=UbuntuServer&sku=18.04-LTS&version=18.04.202012";
                // No location given: the connection's default location is asked.
                var image = Read<AzureVirtualMachineImage>(client.GetAsync($"test/Tenant/GetAzureVirtualMachineImage?subscriptionId=sub-img&projectId={subscriptionConnectionId}&location=" + query).Result);
                Assert.Equal("18.04.202012", image.Name);
                Assert.Equal("westeurope", image.Location);
                Assert.NotNull(image.OsDiskImage);

                var elsewhere = client.GetAsync($"test/Tenant/GetAzureVirtualMachineImage?subscriptionId=sub-img&projectId={subscriptionConnectionId}&location=eastus" + query).Result;
                Assert.False(elsewhere.IsSuccessStatusCode);
                Assert.Contains("was not found", elsewhere.Content.ReadAsStringAsync().Result);
            }
        }

        [Fact]
        public void AdminAzure_ArmTemplatesListedFromTheAppsArmTemplatesFolder()
        {
            var folder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ARMTemplates");
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "web-app.json"), "{}");
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "readme.txt"), "");
            try
            {
                using (VConnectApiHost.UseDatabase(DbSetting))
                using (var client = Client())
                    Assert.Equal(new[] { "web-app" }, Read<List<string>>(client.GetAsync("test/AdminAzure/GetArmTemplates?connectionId=1").Result));
            }
            finally
            {
                System.IO.Directory.Delete(folder, true);
            }
        }
    }
}
