/*
 * Tests the billing web API hosted in-process and two of its scheduled tasks run against a
 * migrated SQL test database. The class fixture builds the database once for all tests. Each
 * database test first asserts that setup worked, showing the setup error if it did not. Task tests
 * seed settings and rows through one context, call Process synchronously, then check the results
 * through a fresh context.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using System.Xml.Linq;
using SelbeLix.WAP.Billing.Api;
using SelbeLix.WAP.Billing.Api.Tasks;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using Xunit;

namespace SelbeLix.Tests
{
    // The billing web API: its own WebApiConfig hosted in-process, and the scheduled tasks it starts per database.
    public class BillingApiTests : IClassFixture<BillingApiTests.MigratedDatabase>
    {
        /// <summary>
        /// The fixture creates this database, and the connection string below targets it, so the
        /// tests and the tasks share one database.
        /// </summary>
        private const string DbName = "selbelix_test_billingapi";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";

        /// <summary>
        /// xUnit builds this once per test class. It records failure in Error rather than throwing,
        /// so each test reports the cause through Assert.True.
        /// </summary>
        public class MigratedDatabase
        {
            public readonly bool Initialized;
            public readonly string Error;

            public MigratedDatabase()
            {
                Initialized = BillingTestDatabase.Create(DbName, out Error);
            }
        }

        private readonly MigratedDatabase _database;

        public BillingApiTests(MigratedDatabase database) { _database = database; }

        /// <summary>
        /// HttpServer acts as the client's handler, so requests go straight to the WebApiConfig
        /// routes with no network port. The base address lets tests use relative paths.
        /// </summary>
        private static HttpClient Client()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/") };
        }

        /// <summary>
        /// Stamps LastUpdatedTime with the current UTC time. Nothing is stored until the caller
        /// runs SaveChanges.
        /// </summary>
        private static void SetAppSetting(BillingDbContext db, string group, string key, string value) =>
            db.AddOrUpdateAppSetting(new AppSettingInfo { Group = group, Key = key, Value = value, LastUpdatedTime = DateTime.UtcNow });

        [Fact]
        public async Task OrgSetup_Ping_AnswersWithTheMachineName()
        {
            using (var client = Client())
            {
                var response = await client.GetAsync("HostProvisioning/OrgSetup");
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Equal("Success: " + Environment.MachineName, await response.Content.ReadAsAsync<string>());
            }
        }

        [Fact]
        public void AgentHealthMonitor_QueuesAnAlertNamingTheStoppedAgent()
        {
            Assert.True(_database.Initialized, _database.Error);
            using (var db = new BillingDbContext(ConnectionString))
            {
                SetAppSetting(db, "Notifications", "AdminEmailIds", "admin@billing.test");
                // Seeds a last-processed time two days old, next to the stopped agent row that the
                // alert should name.
                SetAppSetting(db, "EmailNotification", "AgentServiceHealthScheduledTaskLastProcessedTime", DateTime.UtcNow.AddDays(-2).ToString("o"));
                db.AddOrUpdateAgentStatus(new AgentInfo { ComputerName = "agent-host-7", AgentType = "BillingAgent", Status = AgentStatusEnum.Stopped, LastUpdatedTime = DateTime.UtcNow });
                db.SaveChanges();
            }

            // The task gets its database setting from the same connection string, so it reads the
            // rows seeded above.
            new BillingAgenServiceHealthMonitorScheduledTask(DbContextHelper.GetDatabaseSettingFromConnectionString(ConnectionString)).Process();

            using (var db = new BillingDbContext(ConnectionString))
            {
                // Single fails unless exactly one queued mail names this agent.
                var mail = db.GetEmailDispatchQueueItems().Single(m => m.EmailBody.Contains("agent-host-7"));
                Assert.Equal("admin@billing.test", mail.To);
                Assert.Contains("Stopped", mail.EmailBody);
                Assert.NotNull(db.GetAppSetting("EmailNotification", "AgentServiceHealthScheduledTaskLastProcessedTime"));
            }
        }

        [Fact]
        public void LicenseUsageUploader_PostsTheActiveSubscriptionCountToTheUsageTracker()
        {
            Assert.True(_database.Initialized, _database.Error);
            // HttpListener prefixes must end with a slash. The same URL is stored as
            // UsageTrackerUrl so the uploader posts here.
            var url = "http://127.0.0.1:18231/api/Usage/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // Listening starts before Process runs so the single request is caught. Replying
                // 200 and closing the response lets the uploader's call finish.
                var received = listener.GetContextAsync().ContinueWith(t =>
                {
                    string body;
                    using (var reader = new System.IO.StreamReader(t.Result.Request.InputStream)) body = reader.ReadToEnd();
                    t.Result.Response.StatusCode = 200;
                    t.Result.Response.Close();
                    return body;
                });
                using (var db = new BillingDbContext(ConnectionString))
                {
                    SetAppSetting(db, "UsageTracker", "UsageTrackerUrl", url);
                    SetAppSetting(db, "UsageTracker", "UsageTrackerLastUploadAttemptedTime", DateTime.UtcNow.AddDays(-2).ToString("o"));
                    db.SaveChanges();
                }

                new LicenseUsageUploaderScheduledTask(DbContextHelper.GetDatabaseSettingFromConnectionString(ConnectionString)).Process();

                // The timeout makes the test fail instead of hanging if no upload arrives.
                Assert.True(received.Wait(TimeSpan.FromSeconds(30)));
                // The body is an XML element whose text is Base64 of UTF-8 JSON. No subscriptions
                // are seeded, so the count is 0.
                var usageJson = Encoding.UTF8.GetString(Convert.FromBase64String(XElement.Parse(received.Result).Value));
                Assert.Contains("\"TotalActiveSubscriptions\":0", usageJson);
                using (var db = new BillingDbContext(ConnectionString))
                    Assert.True(DateTime.UtcNow - db.UsageTrackerLastUploadAttemptedTimestamp().ToUniversalTime() < TimeSpan.FromHours(1));
            }
        }
    }
}
