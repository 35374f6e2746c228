using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // The vConnect API's Azure jobs that run on stored data before any Azure sign-in, hosted in-process as
    // VConnectApiTests does (the app's own routes are hidden: a plain {controller}/{action} route).
    public class VConnectTenantAzureApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_azure", "selbelix", "selbelix");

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
    }
}
