using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // The tenant's resource templates through TenantController (its .12/.19 parts) on Web API's
    // pipeline, as VConnectTenantApiTests hosts it; own database selbelix_test_vconnect_tenant_templates.
    public class VConnectTenantTemplatesApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_tenant_templates", "selbelix", "selbelix");

        static string Manifest(string name) => CustomJsonSerializer.SerializeJson(new ResourceTemplateManifestV1 { Name = name });

        [Fact]
        public void TenantTemplates_ImportCloneAndDeleteRefusedWithoutALicence_ListShowsOwnAndSharedTemplates()
        {
            const string sub = "sub-templates";
            var factory = VConnectTestDatabase.Create(DbSetting);
            long ownId, goldId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var own = repo.AddResourceTemplate("my-web", Manifest("my-web"), ResourceTemplateType.VConnectVmTemplate, "tenant@example.test", null, sub, ResourceTemplateScopeType.Tenant);
                var gold = repo.AddResourceTemplate("gold", Manifest("gold"), ResourceTemplateType.VConnectVmTemplate, "Default", null, null, ResourceTemplateScopeType.Global);
                repo.AddResourceTemplate("silver", Manifest("silver"), ResourceTemplateType.VConnectVmTemplate, "Default", null, null, ResourceTemplateScopeType.Global);
                var connection = new PlatformConnectionData { ConnectionName = "vc-templates", ConnectionType = ConnectionTypeEnum.VCenter, IsEnabledForProvisioning = true, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                repo.PlatformConnections.Add(connection);
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = sub, SubscriptionName = "Tenant", AdminId = "tenant@example.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                repo.SaveChanges();
                ownId = own.Id;
                goldId = gold.Id;
                // gold is shared with the tenant's connection, silver is not.
                var subConnection = new SubscriptionConnectionsData { ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.VCenter, SubscriptionId = sub };
                subConnection.SerializeAndSetCustomProperty("ResourceTemplates", new List<ResourceTemplateBasicInfo> { new ResourceTemplateBasicInfo(gold) }, false, null);
                repo.SubscriptionConnections.Add(subConnection);
                repo.SaveChanges();
            }

            using (VConnectApiHost.UseDatabase(DbSetting, new ConnectedUserInfo("tenant@example.test", new[] { "Tenant" })))
            using (var client = Client())
            {
                var imported = client.PostAsJsonAsync("test/Tenant/ImportResourceTemplate?subscriptionId=" + sub, new ResourceTemplateImportData { TemplateJson = Manifest("imported") }).Result;
                Assert.False(imported.IsSuccessStatusCode);
                Assert.Contains("No valid product licence is activated.", imported.Content.ReadAsStringAsync().Result);

                var cloned = client.PostAsJsonAsync("test/Tenant/CloneResourceTemplate?subscriptionId=" + sub, new ResourceTemplateCloneInput { ResourceTemplateId = ownId, Name = "my-web-2" }).Result;
                Assert.False(cloned.IsSuccessStatusCode);
                Assert.Contains("No valid product licence is activated.", cloned.Content.ReadAsStringAsync().Result);

                // The delete records its failure in the call log and answers normally.
                var deleted = client.PostAsJsonAsync("test/Tenant/DeleteResourceTemplate?subscriptionId=" + sub, new ResourceTemplateRef { ResourceTemplateId = ownId }).Result;
                Assert.Equal(System.Net.HttpStatusCode.NoContent, deleted.StatusCode);

                var listed = Read<List<ResourceTemplateInfo>>(client.GetAsync("test/Tenant/GetAllResourceTemplatesForTenant?subscriptionId=" + sub).Result);
                Assert.Equal(new[] { "gold", "my-web" }, listed.Select(t => t.Name).OrderBy(n => n));
            }

            using (var repo = (VConnectDataContext)factory.Create())
            {
                Assert.Equal(new[] { "gold", "my-web", "silver" }, repo.ResourceTemplates.Select(t => t.Name).OrderBy(n => n).ToArray());
                var log = repo.CallLogs.Single(c => c.CallingMethodName == "DeleteResourceTemplateAsync");
                Assert.Equal("Deleting the resource template failed: No valid product licence is activated.", log.Message);
                Assert.Equal(sub, log.SubscriptionId);
            }
        }
    }
}
