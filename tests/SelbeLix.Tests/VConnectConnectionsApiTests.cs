/*
 * Adds platform connections through the connection controllers of the in-process API host, then
 * checks on a new data context which connection rows were stored. The SQL Server test and the
 * backup console test each show that a failed login returns an error and stores nothing. The VIM
 * test shows that an add without a licence is refused. It then stores the connection directly,
 * syncs it, and lists its networks from an inventory prepared beforehand for the same URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Utility;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // Platform connections through the vConnect API's connection controllers, hosted in-process as VConnectApiTests
    // does (the app's own routes are hidden: a plain {controller}/{action} route).
    public class VConnectConnectionsApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_conns", "selbelix", "selbelix");

        static IDisposable UseDatabase() => VConnectApiHost.UseDatabase(DbSetting);

        [Fact]
        public void SqlServerConnection_WrongPasswordIsRefusedAndNothingStored()
        {
            // This factory is used only after the requests, to read what the controller stored.
            var factory = VConnectTestDatabase.Create(DbSetting);
            using (UseDatabase())
            using (var client = Client())
            {
                // The service opens a SqlConnection to the server with the given login (the SQL Server stand-in on 127.0.0.1).
                var connection = new SqlServerConnection { ConnectionName = "sql-wrong", SqlServerName = "127.0.0.1", UserName = "selbelix", Password = "not-the-password" };
                var response = client.PostAsJsonAsync("test/SqlServerConnections/Add", connection).Result;
                Assert.False(response.IsSuccessStatusCode);
                // The refusal message names the server that could not be reached.
                Assert.Contains("Unable to connect to Sql server 127.0.0.1", response.Content.ReadAsStringAsync().Result);
            }
            using (var repo = (VConnectDataContext)factory.Create())
                Assert.Empty(repo.PlatformConnections.Where(c => c.ConnectionType == ConnectionTypeEnum.SqlServer).ToList());
        }
        // A Commvault connection is added once its web console signs its user in. The console's login answer to a wrong
        // password carries no token: the add is refused and nothing is stored.
        [Fact]
        public void CommvaultConnection_WrongPasswordIsRefusedAndNothingStored()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            // The web console stand-in: backup-admin's first login keeps its password "secret".
            using (new CommvaultApi.CommvaultStandIn("http://127.0.0.1:18754/webconsole/api"))
            using (UseDatabase())
            using (var client = Client())
            {
                var connection = new CommvaultConnectionIn { ConnectionName = "cv-lab", WebConsoleUrl = "http://127.0.0.1:18754/webconsole/api", UserName = "backup-admin", Password = "secret" };
                // The first add, with the right password, is the control case and must succeed.
                var added = client.PostAsJsonAsync("test/CommvaultConnections/Add", connection).Result;
                Assert.True(added.IsSuccessStatusCode, added.Content?.ReadAsStringAsync().Result);
                // The same input is sent again with only a new name and a wrong password.
                connection.ConnectionName = "cv-wrong";
                connection.Password = "not-the-secret";
                var refused = client.PostAsJsonAsync("test/CommvaultConnections/Add", connection).Result;
                Assert.False(refused.IsSuccessStatusCode);
                Assert.Contains("Unable to retrieve token from CommVault rest api.", refused.Content.ReadAsStringAsync().Result);
            }
            using (var repo = (VConnectDataContext)factory.Create())
                Assert.Equal(new[] { "cv-lab" }, repo.PlatformConnections.Where(c => c.ConnectionType == ConnectionTypeEnum.Commvault).Select(c => c.ConnectionName).ToArray());
        }

        [Fact]
        public void VCenterConnection_AddRefusedWithoutALicence_AStoredOneIsSyncedAndItsNetworksListed()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            const string url = "https://127.0.0.1:18471/sdk";
            // The inventory held for this URL is what the API's calls to that server see: a
            // datacenter with two networks under it.
            var inventory = global::VMware.Vim.VimInventory.For(url);
            // A null parent puts the datacenter at the inventory root, and its MoRef is the parent
            // of both networks.
            var dc = inventory.Add(new global::VMware.Vim.Datacenter { Name = "DC-conn" }, null);
            inventory.Add(new global::VMware.Vim.Network { Name = "net-front" }, dc.MoRef);
            inventory.Add(new global::VMware.Vim.Network { Name = "net-back" }, dc.MoRef);
            using (UseDatabase())
            using (var client = Client())
            {
                // A new vCenter connection counts its hosts against the licence: there is none.
                var connection = new VSphereConnectionInfo { ConnectionName = "vc-conn", HostServerUrl = url, UserName = "administrator@vsphere.local", Password = "secret", Datacenter = "DC-conn", IsEnabledForProvisioning = true };
                var added = client.PostAsJsonAsync("test/Connections/Add", connection).Result;
                Assert.False(added.IsSuccessStatusCode);
                // Adding the connection counts its hosts against the licence. With no licence the
                // add fails before anything is stored.
                Assert.Contains("The feature 'Core' is not licensed", added.Content.ReadAsStringAsync().Result);

                using (var repo = (VConnectDataContext)factory.Create())
                {
                    Assert.Empty(repo.PlatformConnections.ToList());
                    // The connection is written directly, with the same URL, login and datacenter
                    // as custom properties.
                    var stored = new PlatformConnectionData { ConnectionName = "vc-conn", ConnectionType = ConnectionTypeEnum.VCenter, IsEnabledForProvisioning = true, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                    stored.SetCustomProperty("HostServerUrl", url);
                    stored.SetCustomProperty("UserName", connection.UserName);
                    stored.SetCustomProperty("Password", connection.Password);
                    stored.SetCustomProperty("Datacenter", "DC-conn");
                    repo.PlatformConnections.Add(stored);
                    repo.SaveChanges();
                    // Copying the generated id back lets Sync and the network query address the
                    // stored row.
                    connection.ConnectionId = stored.ConnectionId;
                }
                // The type is set here because the input object was never given one.
                connection.ConnectionType = ConnectionTypeEnum.VCenter;
                Assert.True(client.PostAsJsonAsync("test/Connections/Sync", connection).Result.IsSuccessStatusCode);

                var networks = client.GetAsync("test/Connections/GetConnectionNetworks?connectionId=" + connection.ConnectionId).Result;
                Assert.True(networks.IsSuccessStatusCode, networks.Content.ReadAsStringAsync().Result);
                // The names are sorted before comparing, so the order in which the API lists
                // networks does not matter.
                Assert.Equal(new[] { "net-back", "net-front" }, networks.Content.ReadAsAsync<List<string>>().Result.OrderBy(n => n));
            }
        }
    }
}
