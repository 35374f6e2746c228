using System;
using System.Net.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // The tenant controller's Azure actions (TenantController.10/.15/.17/.20) through Web API's pipeline, where
    // they act on given data before any Azure sign-in; own database selbelix_test_vconnect_tenant_azure.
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
    }
}
