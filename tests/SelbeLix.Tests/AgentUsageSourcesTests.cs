using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Server.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.Billing.Contracts;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.UsageAggregator;
using SelbeLix.WAP.Billing.UsageAggregator.Processors;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.AWS;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.Commvault;
using SelbeLix.WAP.Billing.UsageAggregator.RawUsage;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using Xunit;

namespace SelbeLix.Tests
{
    // The agent's usage jobs (043) that read other hosts, each run once against its stand-in: WAP's
    // usage service, Commvault answers served on 127.0.0.1, AWS Athena.
    public class AgentUsageSourcesTests : IClassFixture<AgentUsageSourcesTests.MigratedBillingDatabase>
    {
        private const string DbName = "selbelix_test_agentsources";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";

        public class MigratedBillingDatabase
        {
            public MigratedBillingDatabase() { Assert.True(BillingTestDatabase.Create(DbName, out var error), error); }
        }

        private readonly CABillingRepoFactory repoFactory = new CABillingRepoFactory(PersistenceFactoryForBillingAgent.GetDatabaseSettingFromConnectionString(ConnectionString));
        private readonly SettingsReader reader = new SettingsReader(new List<IAppSettingData>());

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
            var start = DateTime.UtcNow.Date.AddDays(-1).AddHours(5);
            var record = JObject.FromObject(new UsageRecord
            {
                EventId = 1, SubscriptionId = "sub-wap-usage", ProviderName = "systemcenter", ServiceType = "VirtualMachine", ResourceId = "vm-1", StartTime = start, EndTime = start.AddHours(1),
                Properties = new Dictionary<string, string> { { "VMId", "vm-1" } }, Resources = new Dictionary<string, string> { { "CPU-Allocated", "3" } }
            });
            var settings = Timings(new UsageProcessorSettings(reader) { CatchupHoursForRawUsage = "3", EndpointBaseAddress = "http://127.0.0.1:18461/usage", EndpointUsername = "usage", EndpointPassword = "secret" });
            var core = new CoreSettings(reader) { BillingApiUrl = BillingRpConfiguration.BillingMainRpEndpointBaseUri, BillingApiUserName = "admin", BillingApiPassword = "secret" };

            lock (WapStore.Sync) WapStore.UsageRecords.Add(record);
            try
            {
                using (new AzureStackRpTests.BillingApiOnLocalhost(DbName))
                using (new WapUsageService("http://127.0.0.1:18461/", "usage", "secret"))
                {
                    var source = new UsageRecordSourceService(new Uri(settings.EndpointBaseAddress), settings.EndpointUsername, settings.EndpointPassword);
                    var processor = new UsageRecordProcessor(new RawUsageProcessor(repoFactory, true), settings, core, "test|1", new StateManager(repoFactory), null, source, repoFactory, true);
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
                Assert.Equal(start, hourly.StartTime);
                Assert.Equal(3m, hourly.Cost);
            }
        }

        [Fact]
        public void Commvault_BackupJobsServedOnLocalhostBecomeRawUsage()
        {
            // The Commvault web console's REST answers: a login, then one page of backup jobs.
            var port = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            port.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/webconsole/api/";
            port.Stop();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var serving = Task.Run(() =>
                {
                    for (int i = 0; i < 2; i++)
                    {
                        var context = listener.GetContext();
                        var body = context.Request.Url.AbsolutePath.EndsWith("/Login")
                            ? "{\"token\":\"QSDK tok-1\",\"userGUID\":\"guid-1\"}"
                            : "{\"totalRecordsWithoutPaging\":1,\"jobs\":[{\"jobSummary\":{\"jobId\":78,\"sizeOfMediaOnDisk\":4096,\"status\":\"Completed\",\"jobStartTime\":1796083200,"
                                + "\"lastUpdateTime\":1796086800,\"backupLevelName\":\"Full\",\"subclientName\":\"vm-2\",\"subclient\":{\"subclientId\":5,\"clientId\":3}}}]}";
                        var bytes = Encoding.UTF8.GetBytes(body);
                        context.Response.ContentType = "application/json";
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.Close();
                    }
                });
                var settings = Timings(new CommvaultUsageRecordProcessorSettings(reader) { CommvaultEndpointUrl = url.TrimEnd('/'), CommvaultUser = "agent-backup", CommvaultPassword = "secret" });

                new CommvaultUsageRecordProcessor(settings, new CoreSettings(reader), "test|1", new StateManager(repoFactory), null, repoFactory).DoProcessing().Wait();

                Assert.True(serving.Wait(10000));
            }

            using (var db = new BillingDbContext(ConnectionString))
            {
                var raw = db.RawUsageRecords.Single(r => r.SubscriptionId == "agent-backup");
                Assert.Equal("78", raw.ExternalRecordId);
                Assert.Equal("selbelix-Commvault", raw.ProviderName);
                Assert.False(raw.IsProcessed);
            }
        }

        [Fact]
        public void Aws_AthenaRowsBecomeRawUsageOfTheAccessKey()
        {
            var day = DateTime.UtcNow.Date.AddDays(-1);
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

            new AwsUsageRecordProcessor(settings, new CoreSettings(reader), "test|1", new StateManager(repoFactory), null, repoFactory).DoProcessing().Wait();

            using (var db = new BillingDbContext(ConnectionString))
            {
                var raw = db.RawUsageRecords.Single(r => r.SubscriptionId == "agent-aws-key");
                Assert.Equal("selbelix-Aws", raw.ProviderName);
                Assert.Equal(day.AddHours(3), raw.StartTime);
            }
        }
    }
}
