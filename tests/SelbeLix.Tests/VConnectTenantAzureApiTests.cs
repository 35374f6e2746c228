using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // The tenant controller's Azure actions (TenantController.10/.15/.17/.20) and AzureConnectionsController through Web
    // API's pipeline, where they act on given data before any Azure sign-in; own database selbelix_test_vconnect_tenant_azure.
    public class VConnectTenantAzureApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_tenant_azure", "selbelix", "selbelix");

        [Fact]
        public void DeleteAzureResource_IsRefusedThroughAnotherTenantsSubscriptionConnection()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            int subscriptionConnectionId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var connection = new PlatformConnectionData { ConnectionName = "azure-owner", ConnectionType = ConnectionTypeEnum.Azure, Scope = ConnectionScope.TenantSubscription, ScopeId = "sub-owner", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                repo.PlatformConnections.Add(connection);
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-owner", SubscriptionName = "Owner", AdminId = "owner@example.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                repo.SaveChanges();
                var subConnection = new SubscriptionConnectionsData { SubscriptionId = "sub-owner", ConnectionId = connection.ConnectionId, ConnectionName = connection.ConnectionName, ConnectionType = ConnectionTypeEnum.Azure, CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow };
                repo.SubscriptionConnections.Add(subConnection);
                repo.SaveChanges();
                subscriptionConnectionId = subConnection.Id;
            }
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
    }
}
