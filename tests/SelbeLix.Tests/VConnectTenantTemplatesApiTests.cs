/*
 * Tests the tenant's resource template and SPF network calls end to end. Each test first seeds a
 * freshly dropped and rebuilt database through VConnectTestDatabase.Create. It then opens
 * VConnectApiHost on that database as the tenant user and sends HTTP requests with the host's
 * Client. Responses are decoded with the host's Read. Where a call should leave traces, the test
 * reopens the repository afterwards and checks the stored rows and call logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.SpfClient.SpfService;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // The tenant's resource templates and SPF networks through TenantController (its .ResourceTemplatesAndVMOperations/.TemplateAndBackupAsync/.ConnectionNetworksAndScripts parts) on Web API's
    // pipeline, as VConnectTenantApiTests hosts it; own database selbelix_test_vconnect_tenant_templates.
    public class VConnectTenantTemplatesApiTests
    {
        /// <summary>
        /// All three tests use this one local PostgreSQL database, so each test's Create call drops
        /// the data of the one before. xUnit runs the tests of one class one after another, so no
        /// test's drop cuts into another test.
        /// </summary>
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_tenant_templates", "selbelix", "selbelix");

        /// <summary>
        /// Gives template JSON holding only a name. This is enough for the repository to store a
        /// template and for the import call to receive a body.
        /// </summary>
        static string Manifest(string name) => CustomJsonSerializer.SerializeJson(new ResourceTemplateManifestV1 { Name = name });

        [Fact]
        public void TenantTemplates_ImportCloneAndDeleteRefusedWithoutALicence_ListShowsOwnAndSharedTemplates()
        {
            const string sub = "sub-templates";
            // Drops and rebuilds the database, so the three templates and the connection below are
            // the only rows the API sees.
            var factory = VConnectTestDatabase.Create(DbSetting);
            long ownId, goldId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // The tenant-scoped template is owned by the same user and subscription the API is
                // later called with, so it counts as the tenant's own.
                var own = repo.AddResourceTemplate("my-web", Manifest("my-web"), ResourceTemplateType.VConnectVmTemplate, "tenant@example.test", null, sub, ResourceTemplateScopeType.Tenant);
                var gold = repo.AddResourceTemplate("gold", Manifest("gold"), ResourceTemplateType.VConnectVmTemplate, "Default", null, null, ResourceTemplateScopeType.Global);
                // Silver is global but is never put into the connection's shared list, so the
                // tenant listing must leave it out.
                repo.AddResourceTemplate("silver", Manifest("silver"), ResourceTemplateType.VConnectVmTemplate, "Default", null, null, ResourceTemplateScopeType.Global);
                var connection = new PlatformConnectionData { ConnectionName = "vc-templates", ConnectionType = ConnectionTypeEnum.VCenter, IsEnabledForProvisioning = true, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                repo.PlatformConnections.Add(connection);
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = sub, SubscriptionName = "Tenant", AdminId = "tenant@example.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                // Saves here so the database assigns the Id values read just below. It also fills
                // connection.ConnectionId, which the subscription connection needs.
                repo.SaveChanges();
                ownId = own.Id;
                goldId = gold.Id;
                // gold is shared with the tenant's connection, silver is not.
                var subConnection = new SubscriptionConnectionsData { ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.VCenter, SubscriptionId = sub };
                // Stores gold's basic info under the connection's ResourceTemplates property. This
                // list is what makes a global template visible to the subscription.
                subConnection.SerializeAndSetCustomProperty("ResourceTemplates", new List<ResourceTemplateBasicInfo> { new ResourceTemplateBasicInfo(gold) }, false, null);
                repo.SubscriptionConnections.Add(subConnection);
                repo.SaveChanges();
            }

            using (VConnectApiHost.UseDatabase(DbSetting, new ConnectedUserInfo("tenant@example.test", new[] { "Tenant" })))
            using (var client = Client())
            {
                // Import and clone both fail on the licence check and put its message in the
                // response body.
                var imported = client.PostAsJsonAsync("test/Tenant/ImportResourceTemplate?subscriptionId=" + sub, new ResourceTemplateImportData { TemplateJson = Manifest("imported") }).Result;
                Assert.False(imported.IsSuccessStatusCode);
                Assert.Contains("No valid product licence is activated.", imported.Content.ReadAsStringAsync().Result);

                var cloned = client.PostAsJsonAsync("test/Tenant/CloneResourceTemplate?subscriptionId=" + sub, new ResourceTemplateCloneInput { ResourceTemplateId = ownId, Name = "my-web-2" }).Result;
                Assert.False(cloned.IsSuccessStatusCode);
                Assert.Contains("No valid product licence is activated.", cloned.Content.ReadAsStringAsync().Result);

                // The delete records its failure in the call log and answers normally.
                var deleted = client.PostAsJsonAsync("test/Tenant/DeleteResourceTemplate?subscriptionId=" + sub, new ResourceTemplateRef { ResourceTemplateId = ownId }).Result;
                // Delete does not surface the licence failure. It answers 204 and only writes the
                // error to the call log, checked after the host is closed.
                Assert.Equal(System.Net.HttpStatusCode.NoContent, deleted.StatusCode);

                var listed = Read<List<ResourceTemplateInfo>>(client.GetAsync("test/Tenant/GetAllResourceTemplatesForTenant?subscriptionId=" + sub).Result);
                // Listing gives the tenant's own my-web plus gold, which is shared through the
                // connection. Silver is left out, so two names come back out of the three stored.
                Assert.Equal(new[] { "gold", "my-web" }, listed.Select(t => t.Name).OrderBy(n => n));
            }

            using (var repo = (VConnectDataContext)factory.Create())
            {
                // All three templates are still stored, showing the refused delete removed
                // nothing.
                Assert.Equal(new[] { "gold", "my-web", "silver" }, repo.ResourceTemplates.Select(t => t.Name).OrderBy(n => n).ToArray());
                // Single requires exactly one log row from DeleteResourceTemplateAsync. A second
                // row or none would fail the test.
                var log = repo.CallLogs.Single(c => c.CallingMethodName == "DeleteResourceTemplateAsync");
                Assert.Equal("Deleting the resource template failed: No valid product licence is activated.", log.Message);
                Assert.Equal(sub, log.SubscriptionId);
            }
        }
    
        [Fact]
        public void ResourceTemplateById_OfAnotherTenant_IsNotHandedOut()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            long ownId, otherId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var own = repo.AddResourceTemplate("mine", Manifest("mine"), ResourceTemplateType.VConnectVmTemplate, "tenant@example.test", null, "sub-own", ResourceTemplateScopeType.Tenant);
                // This template belongs to another user and subscription, so fetching it as
                // sub-own must not return it.
                var other = repo.AddResourceTemplate("theirs", Manifest("theirs"), ResourceTemplateType.VConnectVmTemplate, "other@example.test", null, "sub-other", ResourceTemplateScopeType.Tenant);
                repo.SaveChanges();
                ownId = own.Id;
                otherId = other.Id;
            }
            using (VConnectApiHost.UseDatabase(DbSetting, new ConnectedUserInfo("tenant@example.test", new[] { "Tenant" })))
            using (var client = Client())
            {
                Assert.Equal("mine", Read<ResourceTemplateInfo>(client.GetAsync($"test/Tenant/GetResourceTemplateById?subscriptionId=sub-own&resourceTemplateId={ownId}").Result).Name);
                // Asking for the other tenant's id with this subscription reads back as null
                // instead of that template.
                Assert.Null(Read<ResourceTemplateInfo>(client.GetAsync($"test/Tenant/GetResourceTemplateById?subscriptionId=sub-own&resourceTemplateId={otherId}").Result));
            }
        }

        [Fact]
        public void SpfNetworkSubnets_OfTheConnectionsNetwork_AreListedFromVmm()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            // VMM (the SPF stand-in's in-memory service at the connection's address) holds two subnets of the
            // tenant network and one of another network.
            string url = "http://127.0.0.1:8090/" + Guid.NewGuid().ToString("N") + "/vmm";
            Guid stampId = Guid.NewGuid(), networkId = Guid.NewGuid(), front = Guid.NewGuid(), back = Guid.NewGuid();
            // These credentials match the SpfUserName and SpfPassword set on the connection below.
            var vmm = new VMM(new Uri(url)) { Credentials = new NetworkCredential("spfadmin", "secret") };
            vmm.AddToVMSubnets(new VMSubnet { ID = front, StampId = stampId, VMNetworkId = networkId, Name = "front", Subnet = "10.1.0.0/24" });
            vmm.AddToVMSubnets(new VMSubnet { ID = back, StampId = stampId, VMNetworkId = networkId, Name = "back", Subnet = "10.1.1.0/24" });
            // This subnet has the same stamp but a different network id, so it must be filtered
            // out of the answer.
            vmm.AddToVMSubnets(new VMSubnet { ID = Guid.NewGuid(), StampId = stampId, VMNetworkId = Guid.NewGuid(), Name = "other", Subnet = "10.9.0.0/24" });
            // Sends the three subnets to the service before the API queries it.
            vmm.SaveChanges();
            int connectionId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // The admin's network choice for the connection, with the VMM network's id.
                var connection = new PlatformConnectionData { ConnectionName = "spf-networks", ConnectionType = ConnectionTypeEnum.SpfVmCloud, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                connection.SetCustomProperty("SpfServerUrl", url);
                connection.SetCustomProperty("SpfUserName", "spfadmin");
                connection.SetCustomProperty("SpfPassword", "secret");
                // The stamp id matches the subnets' StampId, tying the connection to the VMM stamp
                // that holds them.
                connection.SetCustomProperty("VmmStampId", stampId.ToString());
                connection.SetCustomProperty("VmmCloudId", Guid.NewGuid().ToString());
                // The admin's network list maps the name Tenant-Net to networkId. The API resolves
                // the requested name through this list.
                connection.SerializeAndSetCustomProperty("Networks", new List<SpfNetworkInfo> { new SpfNetworkInfo { Name = "Tenant-Net", id = networkId } });
                repo.PlatformConnections.Add(connection);
                repo.SaveChanges();
                connectionId = connection.ConnectionId;
            }

            using (VConnectApiHost.UseDatabase(DbSetting, new ConnectedUserInfo("tenant@example.test", new[] { "Tenant" })))
            using (var client = Client())
            {
                // The request asks for tenant-net in lower case. The test expects it to match the
                // stored Tenant-Net, so the lookup is expected to ignore case.
                var subnets = Read<SpfNetworkSubnetOut>(client.PostAsJsonAsync("test/Tenant/SpfVmCloudNetworkSubnets?subscriptionId=sub-spf", new SpfSubnetRequestIn { ConnectionId = connectionId, NetworkName = "tenant-net" }).Result);
                Assert.Equal(networkId.ToString(), subnets.NetworkId);
                Assert.Equal(SpfNetworkType.STATIC_IP_POOL, subnets.NetworkType);
                // Only front and back share networkId. The answer maps each subnet's ID string to
                // its CIDR, so two entries come back out of three subnets.
                Assert.Equal(new Dictionary<string, string> { { front.ToString(), "10.1.0.0/24" }, { back.ToString(), "10.1.1.0/24" } }, subnets.Subnet);

                // The name dmz is not in the connection's Networks list, so the call answers with
                // an error message rather than subnets.
                var unknown = client.PostAsJsonAsync("test/Tenant/SpfVmCloudNetworkSubnets?subscriptionId=sub-spf", new SpfSubnetRequestIn { ConnectionId = connectionId, NetworkName = "dmz" }).Result;
                Assert.Contains("Network with name dmz not found on connection", unknown.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
