/*
 * Calls controllers built on AdminTenantCommonController through the in-process Web API host,
 * against this class's own database. One test stores a compressed website record that holds a
 * database connection string, then reads it back through the discovered-resources endpoint. The
 * other turns request-management workflows on through app settings and files a request through the
 * request management service on the same connection string. It then cancels that request through
 * the API, first as another user and then as the submitter.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using CompatCheckAndMigrate.DataContracts;
using SelbeLix.Api.Controllers;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Utility;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.RequestManagementService;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // The vConnect API's controllers built on AdminTenantCommonController, called through Web
    // API's pipeline on a plain {controller}/{action} route (the app's own routes are hidden).
    public class VConnectCommonApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_common", "selbelix", "selbelix");

        /// <summary>
        /// The seeding factory and the host point at the same database, so rows saved through one
        /// are read by the other.
        /// </summary>
        static VConnectRepositoryFactory Database() => VConnectTestDatabase.Create(DbSetting);

        static IDisposable UseDatabase() => VConnectApiHost.UseDatabase(DbSetting);

        [Fact]
        public void DiscoveredResources_WebsiteDataComesBackWithoutTheDatabasePassword()
        {
            var factory = Database();
            long id;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var website = new IISWebsite();
                website.Databases.Add(new Database { ConnectionString = "Server=127.0.0.1;Database=shop;User Id=shopuser;Password=s3cret" });
                // ResourceData holds the website serialized and compressed, so the endpoint has to
                // decompress it before it can answer.
                var resource = new DiscoveredResourceData { ResourceName = "shop-site", ResourceType = ResourceConfigType.IISWebsite, DiscoveredDate = DateTime.UtcNow, ResourceData = website.JsonSerializeAndCompress() };
                repo.DiscoveredResources.Add(resource);
                repo.SaveChanges();
                id = resource.Id;
            }
            using (UseDatabase())
            using (var client = Client())
            {
                var response = client.GetAsync("test/DiscoveredResources/ResourceData?discoveredResourceId=" + id).Result;
                var body = response.Content.ReadAsStringAsync().Result;
                Assert.True(response.IsSuccessStatusCode, body);
                // The body is a JSON-encoded string, so it is decoded once to get the website's
                // JSON text.
                var json = Newtonsoft.Json.JsonConvert.DeserializeObject<string>(body);
                // The user id survives in the returned connection string, while the password value
                // is absent.
                Assert.Contains("shopuser", json);
                Assert.DoesNotContain("s3cret", json);
            }
        }
        [Fact]
        public void Requests_OnlyTheSubmitterCancelsTheRequestsWorkflow()
        {
            // One connection string serves as the workflow store, the tracking store and the
            // request-management database.
            const string rms = "Host=127.0.0.1;Database=selbelix_test_vconnect_common_rms";
            var factory = Database();
            using (var repo = (VConnectDataContext)factory.Create())
            {
                repo.AddOrUpdateAppSetting("RequestManagementSettings", "IsRequestManagementWorkflowsEnabled", "True", false, "Admin");
                repo.AddOrUpdateAppSetting("RequestManagementSettings", "WorkflowStoreConnectionString", rms, false, "Admin");
                repo.AddOrUpdateAppSetting("RequestManagementSettings", "WorkflowTrackingConnectionString", rms, false, "Admin");
                repo.AddOrUpdateAppSetting("RequestManagementSettings", "RequestManagementConnectionString", rms, false, "Admin");
            }
            // The request management service's store behind that connection: alice files a request.
            var service = RequestManagementServiceContext.CreateDefaultContext(rms, rms, rms, null, null, null);
            // The request is filed under one user id, and its form id is what both cancel calls
            // use.
            var formId = service.ManagementService.CreateRequestWorkflow(1, "vm for alice", null, null, "alice", true).RequestFormId.Value;
            using (UseDatabase())
            using (var client = Client())
            {
                // A different user id is refused with an error response, and the form stays
                // Submitted.
                var refused = client.PostAsync("test/AdminAzure/CancelWorkflow?requestFormId=" + formId + "&userId=bob", null).Result;
                var refusal = refused.Content.ReadAsStringAsync().Result;
                Assert.False(refused.IsSuccessStatusCode, refusal);
                Assert.Contains("Only the user who submitted the request", refusal);
                Assert.Equal(RequestFormState.Submitted, service.ManagementDataService.GetRequestForm(formId).FormState);

                // The submitter's id in upper case is accepted, so the submitter check ignores
                // case; the form then moves to Canceled.
                var cancelled = client.PostAsync("test/AdminAzure/CancelWorkflow?requestFormId=" + formId + "&userId=ALICE", null).Result;
                Assert.True(cancelled.IsSuccessStatusCode, cancelled.Content?.ReadAsStringAsync().Result);
                Assert.Equal(RequestFormState.Canceled, service.ManagementDataService.GetRequestForm(formId).FormState);
            }
        }
    }
}
