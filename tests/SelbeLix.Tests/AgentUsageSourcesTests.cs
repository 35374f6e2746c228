/*
 * Runs each agent job that reads usage or state from another host once, inside the test process,
 * against a local service or in-process library double, then checks the rows it wrote. Most tests
 * build a processor from settings objects over an empty SettingsReader, give it the timings from
 * Timings and call DoProcessing once; the Azure, Azure Stack and CSP tests instead store their
 * settings group in the database and read it back as the agent would. Helpers serve JSON answers
 * (Answers), accept FTP uploads (FtpOnLocalhost), put a certificate in the machine store
 * (StoredCertificate) and create WAP subscriptions known to billing (WapSubscription). All tests
 * share the class fixture's database.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AzureResourceManager;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.Billing.Contracts;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.UsageAggregator;
using SelbeLix.WAP.Billing.UsageAggregator.Processors;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.AWS;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.Azure;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.AzureStack;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.Commvault;
using SelbeLix.WAP.Billing.UsageAggregator.RawUsage;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using SelbeLix.WAP.Billing.UsageAggregator.WHMCS;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Common;
using Xunit;

namespace SelbeLix.Tests
{
    // The agent's usage jobs that read other hosts, each run once against its stand-in: WAP's
    // usage service, the Commvault web console stand-in on 127.0.0.1, AWS Athena, Azure and Azure Stack usage from the
    // ARM usage stand-in on 127.0.0.1 (signed in through the ADAL stand-in), the WAP admin API (subscription
    // expiry, low credit), WHMCS answers served on 127.0.0.1, the vConnect API's usage route on 127.0.0.1,
    // an FTP server on 127.0.0.1 (the invoice push), Partner Center (CSP usage).
    public class AgentUsageSourcesTests : IClassFixture<AgentUsageSourcesTests.MigratedBillingDatabase>
    {
        /// <summary>
        /// The database the fixture creates.
        /// </summary>
        private const string DbName = "selbelix_test_agentsources";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";

        public class MigratedBillingDatabase
        {
            public MigratedBillingDatabase() { Assert.True(BillingTestDatabase.Create(DbName, out var error), error); }
        }

        /// <summary>
        /// xUnit makes a new class instance per test, so each test gets its own factory over the
        /// shared database.
        /// </summary>
        private readonly CABillingRepoFactory repoFactory = new CABillingRepoFactory(PersistenceFactoryForBillingAgent.GetDatabaseSettingFromConnectionString(ConnectionString));
        /// <summary>
        /// An empty settings list: every setting the tests need is assigned on the settings object
        /// itself.
        /// </summary>
        private readonly SettingsReader reader = new SettingsReader(new List<IAppSettingData>());

        /// <summary>
        /// Enabled, batches of 100, a 60 s poll, a 1 s error back-off and a 60 s lease; returns the
        /// same object so it can wrap a constructor call.
        /// </summary>
        private T Timings<T>(T settings) where T : JobProcessorBaseSettings
        {
            settings.Enabled = "true"; settings.ReadBatchSize = "100"; settings.PollingIntervalSeconds = "60"; settings.ErrorBackoffIntervalSeconds = "1"; settings.IsMasterExpirationInSeconds = "60";
            return settings;
        }

        [Fact]
        public void WapUsage_RecordsOfTheUsageServiceAreBilledByTheHour()
        {
            var past = new DateTime(2001, 1, 1);
            using (var db = new BillingDbContext(ConnectionString))
            {
                // The lowest-id pricing profile, used for the price and the subscription alike.
                var profile = db.PricingProfiles.OrderBy(p => p.Id).First().Id;
                db.MeteredResourcePricing.Add(new MeteredResourcePricingData
                {
                    PricingProfileId = profile, ProviderName = "systemcenter", ServiceType = "VirtualMachine", MeteredResourceName = "CPU-Allocated", Region = "default",
                    MonthlyUnitPrice = 720m, UnitMultiplier = 1, UnitMultiplierFormula = "1", EffectiveStartDate = past, EffectiveEndDate = new DateTime(2100, 1, 1), IsCollectionEnabled = true
                });
                db.Subscriptions.Add(new SubscriptionData
                {
                    SubscriptionId = "sub-wap-usage", SubscriptionName = "WAP usage", PricingProfileId = profile,
                    CreatedTime = past, UpdatedTime = past, QuotaUpdatedTime = past, DeletedTime = past, OneTimeFeeExpiryDate = past
                });
                db.SaveChanges();
            }
            // Yesterday 05:00 UTC, the start of a one-hour record.
            var start = DateTime.UtcNow.Date.AddDays(-1).AddHours(5);
            // Converted to a JObject, the form held in the WAP usage list.
            var record = JObject.FromObject(new UsageRecord
            {
                EventId = 1, SubscriptionId = "sub-wap-usage", ProviderName = "systemcenter", ServiceType = "VirtualMachine", ResourceId = "vm-1", StartTime = start, EndTime = start.AddHours(1),
                Properties = new Dictionary<string, string> { { "VMId", "vm-1" } }, Resources = new Dictionary<string, string> { { "CPU-Allocated", "3" } }
            });
            // The usage endpoint is on the same local port, with the same credentials, as the
            // WapUsageService below.
            var settings = Timings(new UsageProcessorSettings(reader) { CatchupHoursForRawUsage = "3", EndpointBaseAddress = "http://127.0.0.1:18461/usage", EndpointUsername = "usage", EndpointPassword = "secret" });
            // CoreSettings point at the billing API served below.
            var core = new CoreSettings(reader) { BillingApiUrl = BillingRpConfiguration.BillingMainRpEndpointBaseUri, BillingApiUserName = "admin", BillingApiPassword = "secret" };

            // Added under the shared lock and removed in finally, so other tests using the same
            // list are not affected.
            lock (WapStore.Sync) WapStore.UsageRecords.Add(record);
            try
            {
                using (new AzureStackRpTests.BillingApiOnLocalhost(DbName))
                using (new WapUsageService("http://127.0.0.1:18461/", "usage", "secret"))
                {
                    var source = new UsageRecordSourceService(new Uri(settings.EndpointBaseAddress), settings.EndpointUsername, settings.EndpointPassword);
                    // The raw usage processor shares the factory, and the record source is passed
                    // in directly.
                    var processor = new UsageRecordProcessor(new RawUsageProcessor(repoFactory, true), settings, core, "test|1", new StateManager(repoFactory), null, source, repoFactory, true);
                    // The record handler is called once, directly, rather than through
                    // DoProcessing.
                    processor.ProcessRecordsHandlerAsync().Wait();
                }
            }
            finally
            {
                lock (WapStore.Sync) WapStore.UsageRecords.Remove(record);
            }

            using (var db = new BillingDbContext(ConnectionString))
            {
                var hourly = db.BillingHourlyRecords.Single(r => r.SubscriptionId == "sub-wap-usage");
                Assert.Equal(3, hourly.Units);
                // The hourly row keeps the record's start hour.
                Assert.Equal(start, hourly.StartTime);
                // Worked number: 3 units at a monthly 720 cost 3, i.e. 1 per unit for the hour.
                Assert.Equal(3m, hourly.Cost);
            }
        }

        [Fact]
        public void Commvault_BackupJobsServedOnLocalhostBecomeRawUsage()
        {
            // The Commvault web console stand-in holds one finished backup job of a VM's subclient.
            const string url = "http://127.0.0.1:18752/webconsole/api";
            int jobId;
            // The console answers on the given URL only within this block, so the job runs inside
            // it.
            using (var console = new CommvaultApi.CommvaultStandIn(url))
            {
                console.AddClient("vcenter-1", "VMWAREPSEUDOCLIENT");
                // AddJob returns the job id that the raw record must carry as its external id.
                jobId = console.AddJob("vcenter-1", "vm-2", 4096, new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 1, 1, 0, 0, DateTimeKind.Utc));
                // The Commvault user name is also the subscription id the assertion below looks
                // up.
                var settings = Timings(new CommvaultUsageRecordProcessorSettings(reader) { CommvaultEndpointUrl = url, CommvaultUser = "agent-backup", CommvaultPassword = "secret" });

                new CommvaultUsageRecordProcessor(settings, new CoreSettings(reader), "test|1", new StateManager(repoFactory), null, repoFactory).DoProcessing().Wait();
            }

            using (var db = new BillingDbContext(ConnectionString))
            {
                // The record is expected under the Commvault user, with the job id as external id
                // and not yet processed.
                var raw = db.RawUsageRecords.Single(r => r.SubscriptionId == "agent-backup");
                Assert.Equal(jobId.ToString(), raw.ExternalRecordId);
                Assert.Equal("selbelix-Commvault", raw.ProviderName);
                Assert.False(raw.IsProcessed);
            }
        }

        [Fact]
        public void Aws_AthenaRowsBecomeRawUsageOfTheAccessKey()
        {
            // Yesterday at midnight UTC; the Athena row spans 03:00 to 04:00 of that day.
            var day = DateTime.UtcNow.Date.AddDays(-1);
            // The row is registered for the access key and region that the settings below name.
            Amazon.Athena.AthenaCatalog.For("agent-aws-key", Amazon.RegionEndpoint.USEast1).AddRows("agent_usage", "agent_usage", new[]
            {
                new Dictionary<string, string>
                {
                    { "line_item_resource_id", "i-0agent" }, { "line_item_usage_amount", "1.5" },
                    { "line_item_usage_start_date", day.AddHours(3).ToString("yyyy-MM-dd HH:mm:ss") }, { "line_item_usage_end_date", day.AddHours(4).ToString("yyyy-MM-dd HH:mm:ss") }
                }
            });
            // The setting as the seeder stores it (a JSON object), for one day of usage.
            var settings = Timings(new AwsUsageRecordProcessorSettings(reader)
            {
                AWSConnectionString = JsonConvert.SerializeObject(new Dictionary<string, string>
                {
                    { "AWSAccessKey", "agent-aws-key" }, { "AWSAccessSecretKey", "secret" }, { "RegionEndPoint", "us-east-1" }, { "NumberOfDaysOfUsage", "1" },
                    { "NumberOfHoursOfNoUsage", "24" }, { "OutputLocation", "s3://results/" }, { "AWSDatabase", "agent_usage" }
                })
            });

            // One run; its raw record is found by the access key as subscription id.
            new AwsUsageRecordProcessor(settings, new CoreSettings(reader), "test|1", new StateManager(repoFactory), null, repoFactory).DoProcessing().Wait();

            using (var db = new BillingDbContext(ConnectionString))
            {
                var raw = db.RawUsageRecords.Single(r => r.SubscriptionId == "agent-aws-key");
                Assert.Equal("selbelix-Aws", raw.ProviderName);
                // The start time is taken from the row's yyyy-MM-dd HH:mm:ss text.
                Assert.Equal(day.AddHours(3), raw.StartTime);
            }
        }

        // A customer of the partner application in the Partner Center stand-in, its Azure subscription (ordered)
        // and an hour of the subscription's Azure usage, starting at start; returns the customer's and subscription's ids.
        internal static string[] CspSubscriptionWithUsage(string appId, string domain, DateTime start)
        {
            // Partner operations signed in with the application credentials for partner.<domain>.
            var partner = Microsoft.Store.PartnerCenter.PartnerService.Instance.CreatePartnerOperations(
                Microsoft.Store.PartnerCenter.Extensions.PartnerCredentials.Instance.GenerateByApplicationCredentials(appId, "secret", "partner." + domain));
            // The customer is created by company domain; its id comes back from the call.
            var customer = partner.Customers.CreateAsync(new Microsoft.Store.PartnerCenter.Models.Customers.Customer
            {
                CompanyProfile = new Microsoft.Store.PartnerCenter.Models.Customers.CustomerCompanyProfile { Domain = domain }
            }).Result;
            // Ordering one azure-plan line item creates the customer's subscription, whose id the
            // single line item carries.
            var order = partner.Customers[customer.Id].Orders.CreateAsync(new Microsoft.Store.PartnerCenter.Models.Orders.Order
            {
                LineItems = new[] { new Microsoft.Store.PartnerCenter.Models.Orders.OrderLineItem { OfferId = "azure-plan", FriendlyName = "Azure", Quantity = 1 } }
            }).Result;
            var subscriptionId = order.LineItems.Single().SubscriptionId;
            // One utilization record of 1.5 hours on meter-vm-a1, with one tag, stored on the
            // partner account of this app id.
            Microsoft.Store.PartnerCenter.PartnerAccount.For(appId).AddUtilization(customer.Id, subscriptionId, new Microsoft.Store.PartnerCenter.Models.Utilizations.AzureUtilizationRecord
            {
                UsageStartTime = start, UsageEndTime = start.AddHours(1), Quantity = 1.5m, Unit = "Hours",
                Resource = new Microsoft.Store.PartnerCenter.Models.Utilizations.AzureResource { Id = "meter-vm-a1", Name = "A1 VM", Category = "Virtual Machines", Region = "US West" },
                InstanceData = new Microsoft.Store.PartnerCenter.Models.Utilizations.AzureInstanceData
                {
                    ResourceUri = new Uri("http://127.0.0.1/subscriptions/" + subscriptionId + "/vm-a1"), Location = "westus", Tags = new Dictionary<string, string> { { "Env", "test" } }
                }
            });
            // Customer id first, subscription id second.
            return new[] { customer.Id, subscriptionId };
        }

        // The CSP usage job as the agent builds it from the database's settings (its CspUsageRecordProcessor
        // group naming the customer and subscription), reading the subscription's Azure utilization from the
        // Partner Center stand-in after signing in through the ADAL stand-in.
        [Fact]
        public void CspUsage_AzureUtilizationOfTheCustomersSubscriptionBecomesRawUsage()
        {
            // A fresh application id per run keeps this run's partner account apart from any
            // other.
            var appId = Guid.NewGuid().ToString();
            // The job's first window is the first hour of the day NumberOfDaysOfUsage days back.
            var start = DateTime.UtcNow.Date.AddDays(-1);
            // ids[0] is the customer and ids[1] the subscription.
            var ids = CspSubscriptionWithUsage(appId, "cspusage.agent.test", start);
            var subscriptionId = ids[1];
            // The whole CspUsageRecordProcessor group is stored as the agent would find it, with
            // one day of usage.
            using (var db = new BillingDbContext(ConnectionString))
                foreach (var setting in new Dictionary<string, string> { { "Enabled", "true" }, { "CustomerId", ids[0] }, { "AzureSubscriptionId", subscriptionId },
                    { "AadAppId", appId }, { "AadUsername", "agent@partner.agent.test" }, { "AadPassword", "secret" }, { "NumberOfDaysOfUsage", "1" } })
                    db.AddOrUpdateAppSetting(new AppSettingInfo { Group = "CspUsageRecordProcessor", Key = setting.Key, Value = setting.Value, LastUpdatedTime = DateTime.UtcNow });

            CspUsageRecordProcessorSettings settings;
            // Settings are read from every stored app setting through a repository that is
            // disposed right after.
            using (var repo = repoFactory.Create()) settings = new CspUsageRecordProcessorSettings(new SettingsReader(repo.GetAppSettings()));
            // The timings, as the agent's exe config gives them.
            settings.ReadBatchSize = "100"; settings.PollingIntervalSeconds = "60"; settings.ErrorBackoffIntervalSeconds = "1"; settings.IsMasterExpirationInSeconds = "60";
            // Built through the same helper the agent uses, with dontStart set; the test runs it
            // once with DoProcessing.
            var processor = new UsageAggregatorInitHelpers("test|1", new StateManager(repoFactory), null, repoFactory).CreateCspUsageProcessor(settings, new CoreSettings(reader), dontStart: true);

            // The single run must report success.
            Assert.True(processor.DoProcessing().Result);

            using (var db = new BillingDbContext(ConnectionString))
            {
                var raw = db.RawUsageRecords.Single(r => r.SubscriptionId == subscriptionId);
                Assert.Equal("selbelix-csp", raw.ProviderName);
                Assert.Equal("CSPUsage", raw.UsageSourceString);
                Assert.Equal(start, raw.StartTime);
                // The quantity 1.5 is keyed by the meter id upper-cased, METER-VM-A1.
                Assert.Equal("1.5", raw.Resources["METER-VM-A1"]);
                // The tag Env=test appears as the property tag_env.
                Assert.Equal("test", raw.Properties["tag_env"]);
            }
        }

        // The agent's settings group as the admin stores it over the seeded one, read back as the agent reads its settings.
        private SettingsReader StoredSettings(string group, Dictionary<string, string> values)
        {
            // Each value is written with AddOrUpdate over the group's seeded values.
            using (var db = new BillingDbContext(ConnectionString))
                foreach (var value in values)
                    db.AddOrUpdateAppSetting(new AppSettingInfo { Group = group, Key = value.Key, Value = value.Value, LastUpdatedTime = DateTime.UtcNow });
            // ToList reads every setting before the repository is disposed at the end of the
            // using.
            using (var repo = repoFactory.Create())
                return new SettingsReader(repo.GetAppSettings().ToList());
        }

        [Fact]
        public void Azure_UsageAggregatesPagedByNextLinkBecomeRawUsage()
        {
            // A day within the window the reader asks for (whole days ending NumberOfHoursOfNoUsage hours ago).
            var day = DateTime.UtcNow.AddHours(-24).Date.AddDays(-1);
            // PageSize 1 makes the ARM service answer one aggregate per page, so the job must
            // follow the next link to reach all three.
            using (var arm = new UsageApiStandIn("http://127.0.0.1:18651/") { PageSize = 1 })
            {
                arm.AddUsage("azure-sub-1", "/subscriptions/azure-sub-1/resourceGroups/rg/providers/Microsoft.Compute/virtualMachines/vm-1", "meter-vm", 1.5, day);
                // The storage account's usage carries a tag naming a billing subscription, and the
                // test expects the record booked under that id.
                arm.AddUsage("azure-sub-1", "/subscriptions/azure-sub-1/resourceGroups/rg/providers/Microsoft.Storage/storageAccounts/st1", "meter-st", 2, day,
                    new Dictionary<string, string> { { "SelbeLixBillingSubscriptionId", "sub-azure-tagged" } });
                // azure-sub-2 is not in AzureSubscriptionIdCsv, so no raw record is expected for
                // it.
                arm.AddUsage("azure-sub-2", "/subscriptions/azure-sub-2/resourceGroups/rg/providers/Microsoft.Compute/virtualMachines/vm-2", "meter-vm", 9, day);
                // The ARM URL points at the local service; tenant and app ids are random GUIDs.
                var sr = StoredSettings("AzureUsageRecordProcessor", new Dictionary<string, string>
                {
                    { "AzureSubscriptionIdCsv", "azure-sub-1" }, { "AzureTenantId", Guid.NewGuid().ToString() }, { "AadAppId", Guid.NewGuid().ToString() },
                    { "AadAppPassword", "secret" }, { "ARMBillingServiceURL", "http://127.0.0.1:18651" }
                });

                // Settings and core settings both read the stored group; one run.
                new AzureUsageRecordProcessor(Timings(new AzureUsageRecordProcessorSettings(sr)), new CoreSettings(sr), "test|1", new StateManager(repoFactory), null, repoFactory).DoProcessing().Wait();
            }

            using (var db = new BillingDbContext(ConnectionString))
            {
                // Loaded, then sorted in memory: azure-sub-1 sorts before sub-azure-tagged.
                var raw = db.RawUsageRecords.Where(r => r.ProviderName == "selbelix-azure").ToList().OrderBy(r => r.SubscriptionId).ToList();
                Assert.Equal(new[] { "azure-sub-1", "sub-azure-tagged" }, raw.Select(r => r.SubscriptionId));
                // 1.5 for the VM meter, under its upper-cased key.
                Assert.Equal("1.5", raw[0].Resources["METER-VM"]);
                Assert.Equal(day, raw[0].StartTime);
                // The tagged record's source is AzureMandateUsage.
                Assert.Equal("AzureMandateUsage", raw[1].UsageSourceString);
            }
        }

        [Fact]
        public void AzureStack_SubscriberUsageAggregatesBecomeRawUsage()
        {
            var day = DateTime.UtcNow.AddHours(-24).Date.AddDays(-1);
            // The certificate is in the machine store for the job's sign-in and removed when the
            // block ends.
            using (var certificate = new StoredCertificate("azs-usage"))
            using (var arm = new UsageApiStandIn("http://127.0.0.1:18653/") { PageSize = 1 })
            {
                arm.AddUsage("azs-tenant-1", "/subscriptions/azs-tenant-1/resourceGroups/rg/providers/Microsoft.Compute/virtualMachines/vm-1", "meter-vm", 4, day);
                arm.AddUsage("azs-tenant-2", "/subscriptions/azs-tenant-2/resourceGroups/rg/providers/Microsoft.Storage/storageAccounts/st1", "meter-st", 2, day);
                // The thumbprint names the certificate stored above; the admin ARM URL points at
                // the local service.
                var sr = StoredSettings("AzureStackUsageRecordProcessor", new Dictionary<string, string>
                {
                    { "AdminSubscriptionId", "azs-admin-sub" }, { "TenantId", Guid.NewGuid().ToString() }, { "ApplicationId", Guid.NewGuid().ToString() },
                    { "CertificateThumbprint", certificate.Certificate.Thumbprint }, { "AzureStackAdminArmEndpointUrl", "http://127.0.0.1:18653" },
                    { "AzureStackTokenRequestResourceUrl", "https://adminmanagement.local.azurestack.external/" }
                });

                new AzureStackUsageRecordProcessor(Timings(new AzureStackUsageRecordProcessorSettings(sr)), new CoreSettings(sr), "test|1", new StateManager(repoFactory), null, repoFactory).DoProcessing().Wait();
            }

            using (var db = new BillingDbContext(ConnectionString))
            {
                var raw = db.RawUsageRecords.Where(r => r.ProviderName == "Microsoft.AzureStack").ToList().OrderBy(r => r.SubscriptionId).ToList();
                // Both tenant subscriptions, sorted, with service types taken from the provider in
                // each resource path.
                Assert.Equal(new[] { "azs-tenant-1", "azs-tenant-2" }, raw.Select(r => r.SubscriptionId));
                Assert.Equal(new[] { "Microsoft.Compute", "Microsoft.Storage" }, raw.Select(r => r.ServiceType));
                // 4 units of meter-vm, under the upper-cased key.
                Assert.Equal("4", raw[0].Resources["METER-VM"]);
            }
        }

        // An application's sign-in certificate, self-signed (made with openssl), in the local machine's personal store
        // until disposed (Mono keeps the store under /usr/share/.mono/certs, so a mono child process finds it too).
        internal sealed class StoredCertificate : IDisposable
        {
            /// <summary>
            /// The certificate loaded from cert.pem; the same object is added to the store and
            /// later removed.
            /// </summary>
            public readonly X509Certificate2 Certificate;

            public StoredCertificate(string name)
            {
                // A unique temp folder per certificate, deleted once the certificate is loaded.
                var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cert-" + Guid.NewGuid().ToString("N"))).FullName;
                // Self-signed, RSA 2048-bit, key unencrypted (-nodes), valid for one day, common
                // name set to the given name.
                var openssl = Process.Start(new ProcessStartInfo("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -subj /CN=" + name + " -days 1")
                    { WorkingDirectory = directory, UseShellExecute = false, RedirectStandardError = true });
                // stderr is read to its end before WaitForExit, so openssl cannot block on a full
                // pipe.
                openssl.StandardError.ReadToEnd();
                openssl.WaitForExit();
                Certificate = new X509Certificate2(Path.Combine(directory, "cert.pem"));
                // The folder, with key.pem and cert.pem, is deleted right after the load.
                Directory.Delete(directory, true);
                // Added to the local machine's personal (My) store, opened read-write.
                using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(Certificate);
                }
            }

            public void Dispose()
            {
                using (var store = new X509Store(StoreName.My, StoreLocation.LocalMachine))
                {
                    store.Open(OpenFlags.ReadWrite);
                    // Disposal removes the same certificate from that store.
                    store.Remove(Certificate);
                }
            }
        }

        // Serves one JSON answer per request on 127.0.0.1 (chosen by the request), until disposed.
        private sealed class Answers : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Each request as its path and query plus its body, added under a lock because the
            /// serving loop runs on another thread.
            /// </summary>
            public readonly List<string> Requests = new List<string>();
            /// <summary>
            /// The full prefix with port and path.
            /// </summary>
            public readonly string Url;

            public Answers(string path, Func<HttpListenerRequest, string, string> answer)
            {
                // Port 0 lets the OS pick a free port; it is read and released so that the
                // HttpListener can take it.
                var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                port.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + path;
                port.Stop();
                // HttpListener prefixes must end with '/', so the path passed in must end with
                // one.
                listener.Prefixes.Add(Url);
                listener.Start();
                // Serves requests one after another on a background task.
                Task.Run(() =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        // GetContext throws once Dispose closes the listener, which ends the loop.
                        try { context = listener.GetContext(); } catch (Exception) { return; }
                        // The body is read in full first, so the answer function gets it and
                        // Requests logs it.
                        var body = new System.IO.StreamReader(context.Request.InputStream).ReadToEnd();
                        lock (Requests) Requests.Add(context.Request.Url.PathAndQuery + " " + body);
                        // The answer function chooses the JSON from the request and its body.
                        var bytes = Encoding.UTF8.GetBytes(answer(context.Request, body));
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        // Closing the response sends it.
                        context.Response.Close();
                    }
                });
            }

            public void Dispose() => listener.Close();
        }

        // A WAP subscription (in the WAP stand-in) of the given user, known to billing too.
        private string WapSubscription(string userId)
        {
            // Points the WAP helper at the WAP admin and auth endpoints with admin credentials;
            // WapState uses the same helper afterwards.
            WAPAdminHelper.InitWAPHelper(new CoreSettings(reader) { WindowsAuthSiteEndPoint = "http://127.0.0.1:30072/", WAPAdminEndpointUrl = "http://127.0.0.1:30004/", WAPAdminUserName = "admin", WAPAdminUserPassword = "admin" });
            var wap = WAPAdminHelper.GetWAPHelper().GetAdminClient();
            // A new plan on every call, so each user gets a plan of its own.
            var plan = wap.CreatePlanAsync(new Plan { DisplayName = "Plan of " + userId }).Result;
            // Provisioning returns the subscription whose id becomes the billing subscription id
            // too.
            var id = wap.ProvisionSubscriptionAsync(new AzureProvisioningInfo { PlanId = plan.Id, AccountAdminLiveEmailId = userId }).Result.SubscriptionID;
            var past = new DateTime(2001, 1, 1);
            using (var db = new BillingDbContext(ConnectionString))
            {
                // AdminId is set to the user, with the lowest-id pricing profile.
                db.Subscriptions.Add(new SubscriptionData
                {
                    SubscriptionId = id, SubscriptionName = "WAP", AdminId = userId, PricingProfileId = db.PricingProfiles.OrderBy(p => p.Id).First().Id,
                    CreatedTime = past, UpdatedTime = past, QuotaUpdatedTime = past, DeletedTime = past, OneTimeFeeExpiryDate = past
                });
                db.SaveChanges();
            }
            return id;
        }

        // The user cost summary opens the app's database from the local key-value store (as the installer keeps it).
        private static void WithDatabaseInStore(Action run)
        {
            // The test database's server, name and login, under the keys the store is read by.
            var store = new Dictionary<string, string> { { "DatabaseServer", "127.0.0.1" }, { "DatabaseName", DbName }, { "DatabaseUser", "selbelix" }, { "DatabasePassword", "selbelix" } };
            foreach (var setting in store) KeyValueDataStore.Data.Add(new KeyValueSetting(setting.Key, setting.Value));
            // The keys are removed in finally, even when run throws.
            try { run(); }
            finally { foreach (var key in store.Keys) KeyValueDataStore.Data.Delete(key); }
        }

        /// <summary>
        /// The subscription's current state read through the WAP admin client.
        /// </summary>
        private static SubscriptionState WapState(string subscriptionId) => WAPAdminHelper.GetWAPHelper().GetAdminClient().GetSubscriptionAsync(subscriptionId).Result.State;

        [Fact]
        public void SubscriptionState_SuspendsTheWapSubscriptionOnItsExpiryDay()
        {
            // A fresh WAP subscription, also known to billing.
            var id = WapSubscription("expiry@example.test");
            using (var db = new BillingDbContext(ConnectionString))
            {
                // The expiry property holds today's date followed by ",false".
                db.AddOrUpdateSubscriptionProperties(id, "ExpiryInDays", DateTime.UtcNow.Date.ToString("yyyy-MM-dd") + ",false", DateTime.UtcNow);
                db.SaveChanges();
            }

            // One run, with timings from Timings and otherwise empty notification and core
            // settings.
            new SubscriptionStateProcessor(Timings(new SubscriptionStateProcessorSettings(reader)), new NotificationsSettings(reader), new CoreSettings(reader), "test|1", new StateManager(repoFactory), null, repoFactory)
                .DoProcessing().Wait();

            // Each subscription is handled on its own (async void), after DoProcessing returns.
            for (var i = 0; i < 100 && WapState(id) != SubscriptionState.Suspended; i++) System.Threading.Thread.Sleep(100);
            // The loop above waits up to 100 × 100 ms = 10 s for the suspension before this check.
            Assert.Equal(SubscriptionState.Suspended, WapState(id));
        }

        [Fact]
        public void LowCredits_SuspendsTheWapSubscriptionsOfAUserWithoutCredit()
        {
            var id = WapSubscription("nocredit@example.test");
            using (var db = new BillingDbContext(ConnectionString))
            {
                // A zero balance with the low-credit check on for this user.
                db.UserCredits.Add(new UserCreditsData { UserId = "nocredit@example.test", ISOCurrencySymbol = "USD", CreditBalance = 0, IsLowCreditsCheckerEnabled = true, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow });
                db.SaveChanges();
            }
            // Auto-suspend on low credit is switched on for the run.
            var settings = Timings(new LowCreditsCheckerSettings(reader) { IsAutoSuspendSubscriptionOnLowCredit = "true" });

            // Run inside WithDatabaseInStore, whose store entries are removed afterwards.
            WithDatabaseInStore(() => new LowCreditsChecker(settings, new NotificationsSettings(reader), new CoreSettings(reader), "test|1", new StateManager(repoFactory), null, repoFactory).DoProcessing().Wait());

            Assert.Equal(SubscriptionState.Suspended, WapState(id));
            // SuspendedBy names the low-credit checker.
            using (var db = new BillingDbContext(ConnectionString))
                Assert.Equal("LowCreditChecker", db.Subscriptions.Single(s => s.SubscriptionId == id).SuspendedBy);
        }

        [Fact]
        public void Whmcs_ClientFundsBecomeTheUsersCredit()
        {
            // A WAP subscription for the user whose email the WHMCS client answer carries.
            WapSubscription("whmcs@example.test");
            // getclients is answered with client 7 and the user's email; every other request with
            // one credit of 25.00.
            using (var whmcs = new Answers("/includes/api.php/", (request, body) => body.Contains("action=getclients")
                ? "{\"result\":\"success\",\"totalresults\":1,\"startnumber\":0,\"numreturned\":1,\"clients\":{\"client\":[{\"id\":\"7\",\"email\":\"whmcs@example.test\"}]}}"
                : "{\"result\":\"success\",\"clientid\":\"7\",\"totalresults\":1,\"credits\":{\"credit\":[{\"id\":\"1\",\"date\":\"2026-12-01\",\"description\":\"Top-up\",\"amount\":\"25.00\",\"relid\":\"0\"}]}}"))
            {
                // All timings are set directly on the WHMCS settings, with ProductIdCSV 1.
                var settings = new WHMCSSettings(reader) { Url = whmcs.Url, UserName = "api", Password = "secret", ProductIdCSV = "1", PollingIntervalSeconds = "60", ErrorBackoffIntervalSeconds = "1", IsMasterExpirationInSeconds = "60" };

                // ProcessAsync runs the sync once, inside the store scope.
                WithDatabaseInStore(() => new WhmcsSyncFromProcessor(settings, new NotificationsSettings(reader), new CoreSettings(reader), "test|1", new StateManager(repoFactory), repoFactory).ProcessAsync().Wait());

                // The credits request names client 7, the id from the getclients answer, so the
                // email was matched.
                Assert.Contains(whmcs.Requests, r => r.Contains("action=getcredits&clientid=7"));
            }
            // The balance is 25, the amount of the one credit.
            using (var db = new BillingDbContext(ConnectionString))
                Assert.Equal(25m, db.UserCredits.Single(c => c.UserId == "whmcs@example.test").CreditBalance);
        }

        // The vConnect API's usage route (UsageController, not hostable yet: its base controller waits
        // on WebAppLifecycleEventHandler), answered as it answers: the records after lastID.
        [Fact]
        public void VConnectUsage_RecordsOfTheVConnectApiBecomeRawUsage()
        {
            // Today's midnight minus five hours: yesterday 19:00 UTC.
            var start = DateTime.UtcNow.Date.AddHours(-5);
            var record = new UsageRecord
            {
                EventId = 12, SubscriptionId = "sub-vconnect", ProviderName = "selbelix-vconnect", ServiceType = "VM", ResourceId = "vm-9", StartTime = start, EndTime = start.AddHours(1),
                Properties = new Dictionary<string, string> { { "VMName", "vm-9" } }, Resources = new Dictionary<string, string> { { "CPU", "2" } }
            };
            // Answers with the records whose EventId exceeds the lastID query value: lastID 0
            // returns the record (12 > 0), lastID 12 an empty list.
            using (var api = new Answers("/", (request, body) => JsonConvert.SerializeObject(new UsageRecordList { record }.Where(r => r.EventId > long.Parse(request.QueryString["lastID"])).ToList())))
            {
                using (var db = new BillingDbContext(ConnectionString))
                {
                    // The VConnectAPI group holds the endpoint URL and credentials of the local
                    // API.
                    db.AddOrUpdateAppSetting(new AppSettingInfo { Group = "VConnectAPI", Key = "VConnectApiEndpoint", Value = api.Url, LastUpdatedTime = DateTime.UtcNow });
                    db.AddOrUpdateAppSetting(new AppSettingInfo { Group = "VConnectAPI", Key = "VConnectApiUsername", Value = "vconnect", LastUpdatedTime = DateTime.UtcNow });
                    db.AddOrUpdateAppSetting(new AppSettingInfo { Group = "VConnectAPI", Key = "VConnectApiPassword", Value = "secret", LastUpdatedTime = DateTime.UtcNow });
                }

                // One run with the Timings values.
                new VConnectUsageCollector(Timings(new VConnectUsageCollectorSettings(reader)), "test|1", new StateManager(repoFactory), null, repoFactory).DoProcessing().Wait();

                // Exactly one request, from lastID 0 with batch size 100, the ReadBatchSize
                // Timings sets.
                Assert.StartsWith("/usage?batchSize=100&lastID=0", api.Requests.Single());
            }
            using (var db = new BillingDbContext(ConnectionString))
            {
                var raw = db.RawUsageRecords.Single(r => r.SubscriptionId == "sub-vconnect");
                // The raw record's source is VConnect, with the record's start time.
                Assert.Equal("VConnect", raw.UsageSourceString);
                Assert.Equal(start, raw.StartTime);
            }
        }

        // A small FTP server on 127.0.0.1 (passive mode) that signs anyone in and keeps the files stored to it.
        private sealed class FtpOnLocalhost : IDisposable
        {
            /// <summary>
            /// The control connection listens on a loopback port the OS chooses.
            /// </summary>
            private readonly System.Net.Sockets.TcpListener control = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
            /// <summary>
            /// The control listener's port, readable once the constructor has started it.
            /// </summary>
            public int Port => ((IPEndPoint)control.LocalEndpoint).Port;

            public FtpOnLocalhost()
            {
                // Started in the constructor, so Port can be read straight away.
                control.Start();
                Task.Run(() =>
                {
                    try
                    {
                        // Only one control connection is accepted; when it closes, the task ends.
                        using (var client = control.AcceptTcpClient())
                        {
                            var reader = new System.IO.StreamReader(client.GetStream());
                            // Replies end in CRLF and are flushed at once, so each reply line
                            // reaches the client as it is written.
                            var writer = new System.IO.StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                            System.Net.Sockets.TcpListener data = null;
                            // The greeting goes out before any command.
                            writer.WriteLine("220 ready");
                            for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                            {
                                // The verb is the text before the first space, upper-cased.
                                var verb = line.Split(' ')[0].ToUpperInvariant();
                                // The argument is everything after the verb and one space: "STOR
                                // /a.csv" gives "/a.csv", "PWD" gives an empty string.
                                var argument = line.Length > verb.Length ? line.Substring(verb.Length + 1) : "";
                                // Any user name and password are accepted.
                                if (verb == "USER") writer.WriteLine("331 password");
                                else if (verb == "PASS") writer.WriteLine("230 signed in");
                                else if (verb == "PWD") writer.WriteLine("257 \"/\"");
                                else if (verb == "CWD") writer.WriteLine("250 ok");
                                else if (verb == "PASV")
                                {
                                    // A new data listener for each PASV, on a loopback port the OS
                                    // chooses.
                                    data = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
                                    data.Start();
                                    var port = ((IPEndPoint)data.LocalEndpoint).Port;
                                    // Worked example: port 50000 is sent as 195,80, since 195 ×
                                    // 256 + 80 = 50000.
                                    writer.WriteLine("227 Entering Passive Mode (127,0,0,1," + port / 256 + "," + port % 256 + ")");
                                }
                                else if (verb == "STOR")
                                {
                                    // STOR uses the listener of the preceding PASV; with none,
                                    // data is null and the exception ends the session through the
                                    // outer catch.
                                    writer.WriteLine("150 send");
                                    using (var upload = data.AcceptTcpClient())
                                    using (var content = new System.IO.MemoryStream())
                                    {
                                        // Copies until the client closes the data connection.
                                        upload.GetStream().CopyTo(content);
                                        // Stored under the path as sent, replacing any earlier
                                        // file of that name.
                                        lock (Files) Files[argument] = content.ToArray();
                                    }
                                    // Each data listener serves one upload only.
                                    data.Stop();
                                    writer.WriteLine("226 stored");
                                }
                                else if (verb == "QUIT") { writer.WriteLine("221 bye"); break; }
                                else writer.WriteLine("200 ok");
                            }
                        }
                    }
                    catch (Exception) { }
                });
            }

            /// <summary>
            /// Stopping the listener makes a pending accept throw, which the catch swallows.
            /// </summary>
            public void Dispose() => control.Stop();
        }

        [Fact]
        public void FtpPush_SendsTheApprovedUserInvoicesAsCsv()
        {
            // The first day of the month before the current one; in January this is the first of
            // December of the previous year.
            var month = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1).AddMonths(-1);
            using (var db = new BillingDbContext(ConnectionString))
            {
                // One invoice Approved for the FTP push, covering that month up to its last
                // second.
                db.BillingUserInvoices.Add(new BillingUserInvoiceData
                {
                    AccountUserId = "ftp@example.test", InvoiceStartTime = month, InvoiceEndTime = month.AddMonths(1).AddSeconds(-1), InvoiceCreatedTime = DateTime.UtcNow,
                    ProcessingToFtpServerStatus = InvoiceProcessingStatusEnum.Approved, ISOCurrencySymbol = "USD", CurrencySymbol = "$"
                });
                db.SaveChanges();
            }
            using (var ftp = new FtpOnLocalhost())
            {
                // Zero-amount invoices are pushed too, so this invoice with no lines is sent; the
                // file name takes the invoice cycle date as yyyy-MM.
                var settings = Timings(new FtpPushInvoiceSettings(reader)
                {
                    IsDispatchInvoicesWithZeroAmount = "true", FtpServer = "127.0.0.1", Port = ftp.Port.ToString(), UserName = "ftp", Password = "secret", FtpMode = "FTP", InvoiceFileFormat = "Invoices-[InvoiceCycleDate:yyyy-MM].csv"
                });

                // One run of the push.
                new FtpPushInvoiceProcessor(settings, new CoreSettings(reader), "test|1", new StateManager(repoFactory), null, repoFactory).DoProcessing().Wait();

                // Exactly one file was uploaded.
                var file = Assert.Single(ftp.Files);
                // The leading slash is trimmed because the stored name is the path exactly as the
                // client sent it.
                Assert.Equal("Invoices-" + month.ToString("yyyy-MM") + ".csv", file.Key.TrimStart('/'));
                Assert.Contains("ftp@example.test", Encoding.UTF8.GetString(file.Value));
            }
            // After the push, the invoice's status is ProcessingComplete.
            using (var db = new BillingDbContext(ConnectionString))
                Assert.Equal(InvoiceProcessingStatusEnum.ProcessingComplete, db.BillingUserInvoices.Single(i => i.AccountUserId == "ftp@example.test").ProcessingToFtpServerStatus);
        }
    }
}
