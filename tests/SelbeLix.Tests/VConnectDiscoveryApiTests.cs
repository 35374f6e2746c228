/*
 * Exercises discovery and assessment against real stores. Connections are seeded with their
 * settings as custom properties, and a Windows server's IIS configuration is written as files
 * under the temp folder. Controllers are called over an in-process HTTP client, and
 * VConnectTestDatabase.RunDeployment runs the resulting deployments in-process before results are
 * read back. Discovery goes through the controller only until the job row is stored, then builds
 * the four-step admin template itself and stores it with SqlOperationsRepository. The assessment
 * test runs DiscoverIISWebsitesOp directly to get a discovered site, asks the controller to assess
 * it, and reads the JSON report from disk.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using SelbeLix.Infra.Operations.DeploymentService;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.Platforms.WindowsServer.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // Discovery jobs (DiscoveryController) and IIS website assessments (AssessmentController) of the
    // vConnect API, their deployments run by DeploymentService with vConnect's provider factory; SQL
    // Server through its stand-in on 127.0.0.1:1433, the Windows server's IIS through the
    // CompatCheckAndMigrate stand-in (a folder under <temp>/iis-servers). Own database
    // selbelix_test_vconnect_discovery.
    public class VConnectDiscoveryApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_discovery", "selbelix", "selbelix");
        /// <summary>
        /// Used both as the connection's ComputerName and as the folder name under iis-servers;
        /// that shared name ties the connection to the files written below.
        /// </summary>
        const string Server = "iis-disc-test";

        /// <summary>
        /// Stores a connection of the given type and returns its generated ConnectionId.
        /// </summary>
        static int AddConnection(VConnectRepositoryFactory factory, ConnectionTypeEnum type, params string[] properties)
        {
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // The name is derived from the type, so for example SqlServer becomes
                // "SqlServer-disc".
                var connection = new PlatformConnectionData { ConnectionName = type + "-disc", ConnectionType = type, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                // properties are name, value pairs: for ("ComputerName", Server, "UserName", ...)
                // i takes 0, 2, 4, and an odd count would read past the array's end.
                for (var i = 0; i < properties.Length; i += 2) connection.SetCustomProperty(properties[i], properties[i + 1]);
                repo.PlatformConnections.Add(connection);
                repo.SaveChanges();
                return connection.ConnectionId;
            }
        }

        // The Windows server's IIS: one site on http and net.tcp (port 808), its web.config naming a database.
        static int AddWindowsServer(VConnectRepositoryFactory factory)
        {
            var root = Path.Combine(Path.GetTempPath(), "iis-servers", Server);
            // Mirrors the site's physicalPath C:\inetpub\shop under the server's folder;
            // CreateDirectory also makes the parents and doesn't fail when they exist, so reruns
            // reuse the folder.
            Directory.CreateDirectory(Path.Combine(root, "C", "inetpub", "shop"));
            // One pool on v4.0 and one site "shop" using it, with an http binding on port 80 for a
            // host name and a net.tcp binding on 808; the tests check the runtime version, the
            // net.tcp finding, and that the http host isn't reported.
            File.WriteAllText(Path.Combine(root, "applicationHost.config"),
                "<configuration><system.applicationHost><applicationPools><add name=\"ShopPool\" managedRuntimeVersion=\"v4.0\" /></applicationPools>" +
                "<sites><site name=\"shop\" id=\"2\"><application path=\"/\" applicationPool=\"ShopPool\"><virtualDirectory path=\"/\" physicalPath=\"C:\\inetpub\\shop\" /></application>" +
                "<bindings><binding protocol=\"http\" bindingInformation=\"*:80:shop.example.com\" /><binding protocol=\"net.tcp\" bindingInformation=\"808:*\" /></bindings></site></sites>" +
                "</system.applicationHost></configuration>");
            // The connection string's name ShopDb and its Initial Catalog shopdb are what the
            // tests look for: shopdb as a database found under the site, and ShopDb in the
            // assessment report.
            File.WriteAllText(Path.Combine(root, "C", "inetpub", "shop", "web.config"),
                "<configuration><connectionStrings><add name=\"ShopDb\" connectionString=\"Data Source=127.0.0.1;Initial Catalog=shopdb;User ID=shop;Password=s3cret\" /></connectionStrings></configuration>");
            // Credentials are stored as custom properties next to the computer name.
            return AddConnection(factory, ConnectionTypeEnum.WindowsServer, "ComputerName", Server, "UserName", "administrator", "Password", "secret");
        }

        [Fact]
        public void DiscoveryJob_RecordsTheSqlServersDatabasesAndTheServersIISWebsites()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            var sql = AddConnection(factory, ConnectionTypeEnum.SqlServer, "SqlServerName", "127.0.0.1", "UserName", "selbelix", "Password", "selbelix");
            var windows = AddWindowsServer(factory);

            // Through the controller the job is stored, then the licence check refuses (there is no licence): nothing is queued.
            using (VConnectApiHost.UseDatabase(DbSetting))
            using (var client = Client())
            {
                // One config per connection, so the job covers both the SQL Server and the Windows
                // server.
                var input = new DiscoveryJobInput { Configs = new List<DiscoveryJobConfig> { new DiscoveryJobConfig { ConnectionId = sql }, new DiscoveryJobConfig { ConnectionId = windows } } };
                var refused = client.PostAsJsonAsync("test/Discovery/CreateDiscoveryJob", input).Result;
                // The request is refused, yet the job row is already stored, as the next block
                // checks.
                Assert.False(refused.IsSuccessStatusCode);
                Assert.Contains("No valid product licence", refused.Content.ReadAsStringAsync().Result);
            }
            long jobId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var job = Assert.Single(repo.DiscoveryJobs.ToList());
                // No deployment id was recorded because nothing was queued.
                Assert.Null(job.DiscoveryJobDeploymentId);
                jobId = job.Id;
            }

            // Past the check the controller queues this admin operation: start, one discovery per connection, complete.
            var steps = new[] { ("UpdateDiscoveryJobStartOp", "CommonOperationsProvider", 0), ("DiscoverSqlServerDatabasesOp", "SqlServerOperationsProvider", sql),
                                ("DiscoverIISWebsitesOp", "IISWebsiteOperationsProvider", windows), ("CompleteDiscoveryJobOp", "CommonOperationsProvider", 0) };
            // Each tuple is (operation, provider, connection id or 0), and each step is allowed
            // one retry attempt.
            var items = steps.Select(s =>
            {
                var item = new OperationTemplateItem { Name = s.Item1, Label = s.Item1, Provider = s.Item2, MaxRetryAttempts = 1 };
                item.Params.AddOrUpdate("DiscoveryJobId", jobId.ToString());
                // Every step gets the job id, but 0 marks the start and complete steps, which take
                // no connection.
                if (s.Item3 != 0) item.Params.AddOrUpdate(ConnectionOperation.ConnectionIdParamKey, s.Item3.ToString());
                return item;
            }).ToList();
            // The template, owned by "admin" and named after the job, becomes deployment data; Add
            // stores it and returns it with its DeploymentId.
            var deploymentId = new SqlOperationsRepository(factory).Add(new AdminOperationTemplate("admin", "Discovery job " + jobId, items).GetDeploymentData()).DeploymentId;
            // The checks below need all four steps to have run by the time this returns.
            VConnectTestDatabase.RunDeployment(factory, deploymentId);

            using (var repo = (VConnectDataContext)factory.Create())
            {
                // CompletedDate is set by the last step, CompleteDiscoveryJobOp.
                Assert.NotNull(repo.DiscoveryJobs.Single().CompletedDate);
                var found = repo.DiscoveredResources.Where(r => r.DiscoveryJobId == jobId).ToList();
                // The SQL connection may report several databases on that server; the predicate
                // picks this test's own database, and Config1 holds the server it was found on.
                var database = Assert.Single(found, r => r.PlatformConnectionId == sql && r.ResourceName == DbSetting.DatabaseName);
                Assert.Equal(ResourceConfigType.SqlDatabase, database.ResourceType);
                Assert.Equal("127.0.0.1", database.Config1);
                // The two bindings still give exactly one website record.
                var site = Assert.Single(found, r => r.ResourceType == ResourceConfigType.IISWebsite);
                Assert.Equal("shop", site.ResourceName);
                // Config3 carries the application pool's managedRuntimeVersion.
                Assert.Equal("v4.0", site.Config3);
                // The database named in the site's web.config is recorded as a child of the site
                // through DiscoveryRootResourceId.
                var siteDb = Assert.Single(found, r => r.DiscoveryRootResourceId == site.Id);
                Assert.Equal("shopdb", siteDb.ResourceName);
            }
        }

        [Fact]
        public void Assessment_ReportsTheIISWebsitesNonHttpBinding()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            var windows = AddWindowsServer(factory);
            long siteId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // DiscoverIISWebsitesOp records its findings under a job id, so a job row is
                // created first.
                var job = new DiscoveryJobData { CreatedDate = DateTime.UtcNow, SubmittedByUser = "admin" };
                repo.DiscoveryJobs.Add(job);
                repo.SaveChanges();
                // Runs directly, outside any deployment, with the connection id and the job id as
                // its parameters.
                new DiscoverIISWebsitesOp(factory, new JsonParameters { { "PlatformConnectionId", windows.ToString() }, { "DiscoveryJobId", job.Id.ToString() } }).Execute();
                // Single needs the site to be the only website discovered in this fresh database.
                siteId = repo.DiscoveredResources.Single(r => r.ResourceType == ResourceConfigType.IISWebsite).Id;
            }

            long deploymentId;
            using (VConnectApiHost.UseDatabase(DbSetting))
            using (var client = Client())
            {
                // The assessment is queued as a deployment, and its id is the response body.
                deploymentId = Read<long>(client.PostAsync("test/Assessment/CreateAssessmentJob?discoveredResourceId=" + siteId, null).Result);
            }
            VConnectTestDatabase.RunDeployment(factory, deploymentId);

            // The report is stored as <site id>.json in the AssessmetStorage folder under the
            // application base directory.
            var report = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, VConnectConstants.AssessmetStorage, siteId + ".json"));
            // The net.tcp binding is reported by its protocol, the http binding's host is not
            // mentioned, and the web.config connection string name appears.
            Assert.Contains("Binding 'net.tcp/808:*' uses the protocol 'net.tcp'", report);
            Assert.DoesNotContain("shop.example.com", report);
            Assert.Contains("ShopDb", report);
        }
    }
}
