using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Web.Hosting.Administration;
using SelbeLix.Infra.Operations.DeploymentService;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Xunit;

namespace SelbeLix.Tests
{
    // Platform operations run by DeploymentService through vConnect's operations provider factory, own database
    // selbelix_test_platform_templates: WAP websites (the WapWebsites platform over the Wap.ApiClient.Websites clients) against the Websites stand-in
    // (stubs/Microsoft.Web.Hosting.Administration, 127.0.0.1:18068) and the Web Deploy stand-in (a site is a folder
    // under <temp>/webdeploy-sites).
    public class PlatformTemplatesTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_platform_templates", "selbelix", "selbelix");

        static OperationTemplateItem WebsitesOp(string name, JsonParameters parameters) =>
            new OperationTemplateItem { Name = name, Desc = name, Label = name, Type = OperationTemplateItemType.Code, MaxRetryAttempts = 1, Provider = VConnectCommonConstants.OperationsProviderWapWebsite, Params = parameters };

        // A WAP Websites connection to cloud-1 of the stand-in.
        static PlatformConnectionData AddWebsitesConnection(VConnectDataContext repo)
        {
            var connection = new PlatformConnectionData { ConnectionName = "wap-websites", ConnectionType = ConnectionTypeEnum.WapWebsites, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
            foreach (var p in new[] { ("AdminEndpointUrl", "http://127.0.0.1:18068"), ("AdfsAuthEndpointUrl", "http://127.0.0.1:18068/adfs"), ("Domain", "corp"), ("UserName", "webadmin"), ("Password", "s3cret"), ("WebsitesCloudId", "cloud-1") })
                connection.SetCustomProperty(p.Item1, p.Item2);
            repo.PlatformConnections.Add(connection);
            repo.SaveChanges();
            return connection;
        }

        static long QueueDeployment(VConnectRepositoryFactory factory, string name, params OperationTemplateItem[] operations)
        {
            var template = new OperationTemplate { Name = name, Operations = operations.ToList() };
            return new SqlOperationsRepository(factory).Add(new DeploymentInfo
            {
                DeploymentName = name, OperationTemplateJson = template.ToString(), Status = DeploymentStatus.Created, InputParameters = new JsonParameters(),
                CreatedOn = DateTime.UtcNow, StartTime = DateTime.UtcNow, CompletedTime = DateTime.UtcNow
            }).DeploymentId;
        }

        // A site of the WAP Websites cloud moved to another site: DownloadWapWebsiteOp reads the source site's publishing
        // profile from the cloud and downloads its content with Web Deploy, UploadToWebsiteOp deploys that download to the
        // target site by the target's publishing profile. A relative TargetDir lies under the run's deployment and operation ids.
        [Fact]
        public void WapWebsites_DownloadAndUploadRunByTheDeploymentService_DeployTheSiteToTheTarget()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            string source = "shop-" + Guid.NewGuid().ToString("N"), target = "shop2-" + Guid.NewGuid().ToString("N");
            string sites = Path.Combine(Path.GetTempPath(), "webdeploy-sites"), work = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Path.Combine(sites, source, "css"));
            File.WriteAllText(Path.Combine(sites, source, "index.html"), "<h1>Shop</h1>");
            File.WriteAllText(Path.Combine(sites, source, "css", "site.css"), "h1 { color: teal; }");
            using (var cloud = new WebsitesStandIn(18068))
            {
                cloud.AddSite("cloud-1", new WebSystem { Name = "web-east", Location = "east" }, new SiteWithDetails { Name = source, Subscription = "sub-web", WebSpace = "webspace-east" });
                long deploymentId;
                using (var repo = (VConnectDataContext)factory.Create())
                {
                    var connection = AddWebsitesConnection(repo);
                    deploymentId = QueueDeployment(factory, "MoveWapWebsite",
                        WebsitesOp("DownloadWapWebsiteOp", new JsonParameters { { "PlatformConnectionId", connection.ConnectionId.ToString() }, { "CloudId", "cloud-1" },
                            { "Subscription", "sub-web" }, { "WebSpace", "webspace-east" }, { "SiteName", source }, { "TargetDir", work } }),
                        WebsitesOp("UploadToWebsiteOp", new JsonParameters { { "SourceSiteName", source }, { "TargetSiteName", target },
                            { target + "-PublishProfile", "<publishData><publishProfile publishMethod=\"MSDeploy\" msdeploySite=\"" + target + "\" /></publishData>" } }));
                }

                var deployment = VConnectTestDatabase.RunDeployment(factory, deploymentId);

                Assert.Equal("h1 { color: teal; }", File.ReadAllText(Path.Combine(sites, target, "css", "site.css")));
                Assert.Equal("<h1>Shop</h1>", File.ReadAllText(Path.Combine(sites, target, "index.html")));
                var ops = new SqlOperationsRepository(factory).GetDeploymentOperations(deploymentId).OrderBy(o => o.Order).ToList();
                Assert.Equal("Successfully downloaded site '" + source + "'. TotalChanges: 2. Bytes Copied: 32.", ops[0].ResultMessage);
                var downloads = Path.Combine(Environment.CurrentDirectory, deploymentId.ToString());
                Assert.Equal(Path.Combine(downloads, ops[0].OperationId.ToString(), work), ops[0].ResultData[source + "-DownloadDir"]);
                Assert.Equal("Website content uploaded successfully. Total Changes: 2. Bytes Copied: 32.", ops[1].ResultMessage);
                foreach (var dir in new[] { Path.Combine(sites, source), Path.Combine(sites, target), downloads }) Directory.Delete(dir, true);
            }
        }

        // Discovery of the cloud's sites: DiscoverWapWebsitesOp stores each site of each web system as a discovered
        // resource of the job, and each of its SQL connection strings as a SQL Server database linked to it.
        [Fact]
        public void WapWebsites_DiscoveryRunByTheDeploymentService_StoresTheSitesAndTheirDatabases()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            using (var cloud = new WebsitesStandIn(18068))
            {
                cloud.AddSite("cloud-1", new WebSystem { Name = "web-east", Location = "east" },
                    new SiteWithDetails { Name = "orders", Subscription = "sub-web", WebSpace = "webspace-east", Owner = "tenant@example.test", State = "Running", SKU = "Standard", NumberOfWorkers = 2, ComputeMode = ComputeModeOptions.Dedicated, SiteMode = "Limited" },
                    new ConnStringInfo { Name = "OrdersDb", Type = DatabaseServerType.SQLServer, ConnectionString = "Data Source=SQL01;Initial Catalog=Orders;User ID=orders_app;Password=x" });
                long jobId, deploymentId;
                int connectionId;
                using (var repo = (VConnectDataContext)factory.Create())
                {
                    connectionId = AddWebsitesConnection(repo).ConnectionId;
                    var job = new DiscoveryJobData { CreatedDate = DateTime.UtcNow, SubmittedByUser = "admin", Messages = "queued" };
                    repo.DiscoveryJobs.Add(job);
                    repo.SaveChanges();
                    jobId = job.Id;
                }
                deploymentId = QueueDeployment(factory, "DiscoverWapWebsites",
                    WebsitesOp("DiscoverWapWebsitesOp", new JsonParameters { { "PlatformConnectionId", connectionId.ToString() }, { "DiscoveryJobId", jobId.ToString() } }));

                var deployment = VConnectTestDatabase.RunDeployment(factory, deploymentId);

                Assert.Equal("Discovered: '1' Wap Websites.", new SqlOperationsRepository(factory).GetDeploymentOperations(deploymentId).Single().ResultMessage);
                using (var repo = (VConnectDataContext)factory.Create())
                {
                    var found = repo.DiscoveredResources.Where(r => r.DiscoveryJobId == jobId).ToList();
                    var site = found.Single(r => r.ResourceType == ResourceConfigType.WapWebsite);
                    Assert.Equal("orders", site.ResourceName);
                    Assert.Equal("cloud-1/web-east/tenant@example.test/sub-web/webspace-east", site.SourceContainer);
                    Assert.Equal(ResourceRuntimeState.Running, site.RuntimeState);
                    Assert.Equal(new[] { "2", "Dedicated", "Limited", "Standard" }, new[] { site.Config1, site.Config2, site.Config3, site.Config4 });
                    var database = repo.DiscoveredResources.Single(r => r.DiscoveryRootResourceId == site.Id);
                    Assert.Equal(ResourceConfigType.SqlServer, database.ResourceType);
                    Assert.Equal("sql01/orders", database.SourceUniqueId);
                    Assert.Equal(new[] { "SQL01", "Orders", "orders_app" }, new[] { database.Config1, database.Config2, database.Config3 });
                }
            }
        }
    }
}
