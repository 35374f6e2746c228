/*
 * Runs the built agent executable with no argument and checks what the jobs it starts write to the
 * database, the WAP store file and the SMTP server. Run is the central path: it stores the SMTP,
 * WAP and usage-endpoint settings plus the test's Enabled flags, brings up the billing API, a WAP
 * usage service on a free port and the agent, polls a done check every five seconds for up to 2.5
 * minutes, then stops the agent with Enter. StartAgent fills the static AgentErrors so that Stop
 * can report stderr, and WapState reads back the store file the agent updates. Both tests share
 * the fixture's database, so settings and rows left by one persist into the other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.WindowsAzure.Server.AdminManagement;
using Microsoft.WindowsAzure.Server.Management;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SmtpServer;
using Xunit;

namespace SelbeLix.Tests
{
    // The billing agent exe with no argument: the usage aggregator starts the jobs that the
    // database's settings enable, against the WAP stand-in (admin API through its store file, usage
    // service and its add-on events on 127.0.0.1), the SMTP stand-in and the billing API served on 127.0.0.1; Enter stops it.
    public class AgentStartTests : IClassFixture<AgentStartTests.MigratedBillingDatabase>
    {
        /// <summary>
        /// The database the fixture creates and the rewritten agent config names.
        /// </summary>
        private const string DbName = "selbelix_test_agentstart";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";

        public class MigratedBillingDatabase
        {
            /// <summary>
            /// Created once per test class; if creation fails, every test fails with the returned
            /// error text.
            /// </summary>
            public MigratedBillingDatabase() { Assert.True(BillingTestDatabase.Create(DbName, out var error), error); }
        }

        /// <summary>
        /// One temp folder holding both the exe copy and the WAP store file, the same path on every
        /// run.
        /// </summary>
        private static readonly string Folder = Path.Combine(Path.GetTempPath(), "selbelix-agentstart-test");
        /// <summary>
        /// The agent's process finds this file through WAP_STANDIN_STORE; WapState reads it back.
        /// </summary>
        private static readonly string WapStoreFile = Path.Combine(Folder, "wap-store.json");

        /// <summary>
        /// Each array is group, key, value in that order; an array with fewer than three items
        /// throws when indexed. Every setting is stored with the current time as its update time.
        /// </summary>
        private static void Settings(params string[][] settings)
        {
            using (var db = new BillingDbContext(ConnectionString))
                foreach (var s in settings) db.AddOrUpdateAppSetting(new AppSettingInfo { Group = s[0], Key = s[1], Value = s[2], LastUpdatedTime = DateTime.UtcNow });
        }

        /// <summary>
        /// Binds the loopback to port 0 so the OS picks a free port, reads the number and releases
        /// it; the caller then binds that number itself.
        /// </summary>
        private static int FreePort()
        {
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            port.Start();
            try { return ((System.Net.IPEndPoint)port.LocalEndpoint).Port; } finally { port.Stop(); }
        }

        // An hourly record of a priced resource, which the daily aggregator merges into its day.
        private static void HourlyRecord(string subscriptionId)
        {
            // Yesterday at 10:00 UTC, a complete past hour.
            var start = DateTime.UtcNow.Date.AddDays(-1).AddHours(10);
            using (var db = new BillingDbContext(ConnectionString))
            {
                // Pricing profile 1 must already exist in the seeded database; this row is saved
                // first so its Id is set before the hourly record refers to it.
                var pricing = db.MeteredResourcePricing.Add(new MeteredResourcePricingData
                {
                    PricingProfileId = 1, ProviderName = "vm", ServiceType = "compute", MeteredResourceName = "cpu-hours", MonthlyUnitPrice = 730m,
                    UnitMultiplier = 1, UnitMultiplierFormula = "1", EffectiveStartDate = new DateTime(2000, 1, 1), EffectiveEndDate = new DateTime(2100, 1, 1), IsCollectionEnabled = true
                });
                db.SaveChanges();
                // Two units over one hour; the no-argument test expects the daily row to carry the
                // same 2.
                db.BillingHourlyRecords.Add(new BillingHourlyData(subscriptionId, "vm", "compute", "vm-1", "cpu-hours", start, start.AddHours(1))
                {
                    MeteredResourcePricingDataId = pricing.Id, Count = 1, Units = 2, BillableUnits = 2, AggregatedUnits = 2, CreatedTime = DateTime.UtcNow
                });
                db.SaveChanges();
            }
        }

        // The agent exe with no argument, copied beside a config naming this class's database, the billing API
        // served by the test and the WAP usage service's address; the WAP admin API's store file through WAP_STANDIN_STORE.
        private static Process StartAgent(string usageEndpoint)
        {
            // Five levels up from the test's output folder, then down into the agent's build
            // folder.
            var bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "programs",
                "SelbeLix.WAP.Billing.AgentService", "bin", "Debug", "net48"));
            Directory.CreateDirectory(Folder);
            const string exe = "SelbeLix.WAP.Billing.AgentService.exe";
            // The exe is overwritten on every start, so each run uses the current build.
            File.Copy(Path.Combine(bin, exe), Path.Combine(Folder, exe), true);
            // The jobs' first run comes 1 s after they start; a lease of the previous run lapses after 5 s.
            File.WriteAllText(Path.Combine(Folder, exe + ".config"), File.ReadAllText(Path.Combine(bin, exe + ".config"))
                .Replace("Initial Catalog=SelbeLixBilling;", "Initial Catalog=" + DbName + ";")
                .Replace("http://127.0.0.1:8081/", BillingRpConfiguration.BillingMainRpEndpointBaseUri)
                .Replace("http://127.0.0.1:30022/usage", usageEndpoint)
                .Replace("ErrorBackoffIntervalSeconds\" value=\"30\"", "ErrorBackoffIntervalSeconds\" value=\"1\"")
                .Replace("IsMasterExpirationInSeconds\" value=\"120\"", "IsMasterExpirationInSeconds\" value=\"5\""));
            // No mode argument; stderr is redirected as well so that its text can go into the
            // exit-code assertion.
            var start = new ProcessStartInfo("mono", exe) { WorkingDirectory = Folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["MONO_PATH"] = bin;
            // Points the agent at the same store file the test writes and reads.
            start.EnvironmentVariables["WAP_STANDIN_STORE"] = WapStoreFile;
            var process = Process.Start(start);
            // Reading stderr starts at once and is kept in a static field, so only one agent may
            // run at a time; tests of one class run one after another under xUnit.
            AgentErrors = process.StandardError.ReadToEndAsync();
            return process;
        }

        // The running agent's stderr, read from its start so that the pipe never fills.
        private static System.Threading.Tasks.Task<string> AgentErrors;

        // Enter stops the aggregator (ShuttingDown, exit code 0).
        private static void Stop(Process process)
        {
            // The stdout read starts before Enter is sent, so the shutdown text cannot be lost to
            // a full pipe.
            var output = process.StandardOutput.ReadToEndAsync();
            process.StandardInput.Write("\n");
            Assert.True(process.WaitForExit(120000), "no exit");
            // On a non-zero exit the message carries the code and all of stderr;
            // AgentErrors.Result completes once the process has closed the stream.
            Assert.True(process.ExitCode == 0, "exit code " + process.ExitCode + ", stderr: " + AgentErrors.Result);
            // ShuttingDown in stdout shows the stop came through Enter.
            Assert.Contains("ShuttingDown", output.Result);
        }

        // The subscription's state in the WAP stand-in's store file, as the agent wrote it (null while it is being written).
        private static SubscriptionState? WapState(string subscriptionId)
        {
            // Follows Subscriptions, then the id, then State in the JSON and casts the number to
            // the enum; only IO and JSON errors, such as a half-written file, become null, and any
            // other error is still thrown.
            try { return (SubscriptionState)(int)JObject.Parse(File.ReadAllText(WapStoreFile))["Subscriptions"][subscriptionId]["State"]; }
            catch (Exception e) when (e is IOException || e is JsonException) { return null; }
        }

        // Runs the agent with the given settings stored (besides the SMTP and WAP ones) until done or 2.5 minutes
        // have passed, then stops it; returns the mails the SMTP stand-in received.
        private static List<ReceivedMail> Run(Func<bool> done, params string[][] settings)
        {
            // A free port for this run's usage service, so runs never share a fixed port.
            var usagePrefix = "http://127.0.0.1:" + FreePort() + "/";
            using (var smtp = new SmtpStandIn())
            {
                // Settings common to every run: SMTP at the local server's port without SSL, the
                // WAP admin and auth endpoints and credentials, the usage endpoint credentials and
                // three hours of raw usage catch-up.
                Settings(new[] { "Notifications", "SMTPHost", "127.0.0.1" }, new[] { "Notifications", "SMTPPort", smtp.Port.ToString() }, new[] { "Notifications", "SMTPIsSSL", "false" },
                    new[] { "Core", "WAPAdminEndpointUrl", "http://127.0.0.1:30004/" }, new[] { "Core", "WindowsAuthSiteEndPoint", "http://127.0.0.1:30072/" },
                    new[] { "Core", "WAPAdminUserName", "admin" }, new[] { "Core", "WAPAdminUserPassword", "admin" },
                    new[] { "UsageProcessor", "EndpointUsername", "usage" }, new[] { "UsageProcessor", "EndpointPassword", "secret" }, new[] { "UsageProcessor", "CatchupHoursForRawUsage", "3" });
                // The test's own settings are stored after the common ones.
                Settings(settings);
                // Disposal runs in reverse: the agent process first, then the usage service, then
                // the billing API.
                using (new AzureStackRpTests.BillingApiOnLocalhost(DbName))
                using (new WapUsageService(usagePrefix, "usage", "secret"))
                using (var process = StartAgent(usagePrefix + "usage"))
                {
                    // Polls done every 5 s; after 2.5 minutes the agent is stopped anyway and the
                    // test's own assertions decide.
                    for (var wait = Stopwatch.StartNew(); !done() && wait.Elapsed < TimeSpan.FromMinutes(2.5);) System.Threading.Thread.Sleep(5000);
                    Stop(process);
                }
                // The list is taken after the agent has stopped, while the SMTP server is still
                // open.
                return smtp.Received;
            }
        }

        /// <summary>
        /// Queues a New mail whose subject identifies it; Dispatched later finds it by that
        /// subject.
        /// </summary>
        private static void QueueMail(string subject)
        {
            using (var db = new BillingDbContext(ConnectionString))
                db.AddItemToEmailDispatchQueue(new EmailDispatchQueueItem
                {
                    From = "billing@example.test", To = "start@example.test", Subject = subject, EmailBody = "<p>" + subject + "</p>",
                    ContentType = "text/html", Status = DispatchStatus.New, CreatedTimestamp = DateTime.UtcNow
                });
        }

        /// <summary>
        /// True once any queued mail with that subject is marked Dispatched; the rows are loaded
        /// and their status compared in memory.
        /// </summary>
        private static bool Dispatched(string subject)
        {
            using (var db = new BillingDbContext(ConnectionString))
                return db.EmailDispatchQueue.Where(m => m.Subject == subject).ToList().Any(m => m.Status == DispatchStatus.Dispatched);
        }

        [Fact]
        public void NoArgument_RunsTheProcessorsTheDatabaseEnables()
        {
            // An hourly record for the daily aggregator to merge.
            HourlyRecord("sub-start-daily");
            QueueMail("Started");
            // A fixed past date for the subscriptions' timestamps.
            var past = new DateTime(2001, 1, 1);
            var today = DateTime.UtcNow.Date;
            using (var db = new BillingDbContext(ConnectionString))
            {
                // The WAP usage record's priced resource, its subscription and one expiring today, in billing and in WAP.
                db.MeteredResourcePricing.Add(new MeteredResourcePricingData
                {
                    PricingProfileId = 1, ProviderName = "systemcenter", ServiceType = "VirtualMachine", MeteredResourceName = "CPU-Allocated", Region = "default",
                    MonthlyUnitPrice = 720m, UnitMultiplier = 1, UnitMultiplierFormula = "1", EffectiveStartDate = past, EffectiveEndDate = new DateTime(2100, 1, 1), IsCollectionEnabled = true
                });
                // Two billing subscriptions: one gets usage and an add-on, the other expires
                // today.
                foreach (var id in new[] { "sub-start-usage", "sub-start-expiry" })
                    db.Subscriptions.Add(new SubscriptionData
                    {
                        SubscriptionId = id, SubscriptionName = id, AdminId = "start@example.test", PricingProfileId = 1,
                        CreatedTime = past, UpdatedTime = past, QuotaUpdatedTime = past, DeletedTime = past, OneTimeFeeExpiryDate = past
                    });
                db.SaveChanges();
                // The expiry property holds today's date followed by ",false"; the test expects
                // this WAP subscription suspended.
                db.AddOrUpdateSubscriptionProperties("sub-start-expiry", "ExpiryInDays", today.ToString("yyyy-MM-dd") + ",false", DateTime.UtcNow);
                db.SaveChanges();
            }
            // Created here because the store file is written before StartAgent, which also creates
            // the folder, runs.
            Directory.CreateDirectory(Folder);
            // The usage subscription holds an add-on priced by profile 1, subscribed in WAP (the add-on event below).
            var addOn = new PlanAddOn { Id = "addon-start", DisplayName = "Start add-on", ServiceQuotas = { new ServiceQuota { ServiceName = SelbeLix.WAP.Billing.Common.Settings.Constants.RegisteredServiceName,
                Settings = { new ServiceQuotaSetting { Key = "PricingProfileId", Value = "1" } } } } };
            // Both subscriptions start Enabled in WAP with the same admin email.
            var subscriptions = new[] { "sub-start-usage", "sub-start-expiry" }.ToDictionary(id => id, id => new AdminSubscription { SubscriptionID = id, AccountAdminLiveEmailId = "start@example.test", State = SubscriptionState.Enabled });
            // The usage subscription refers to the add-on by id and instance id, the same pair the
            // add-on event below carries.
            subscriptions["sub-start-usage"].AddOnReferences.Add(new PlanAddOnReference { AddOnId = addOn.Id, AddOnInstanceId = "addon-start-1" });
            subscriptions["sub-start-usage"].CoAdminNames.Add("co@example.test");
            // Subscriptions and add-ons are keyed by id, the shape WapState reads back.
            File.WriteAllText(WapStoreFile, JsonConvert.SerializeObject(new { Subscriptions = subscriptions, AddOns = new Dictionary<string, PlanAddOn> { { addOn.Id, addOn } } }));
            // A POST add-on event for sub-start-usage with event id 1, naming the same add-on and
            // instance.
            var addOnEvent = JObject.FromObject(new { Method = "POST", EntityParentId = "sub-start-usage", EventId = 1, Entity = new { AddOnId = addOn.Id, AddOnInstanceId = "addon-start-1" } });
            // Three units of CPU-Allocated for yesterday 05:00 to 06:00; the test expects an
            // hourly row with those 3 units.
            var usage = JObject.FromObject(new UsageRecord
            {
                EventId = 1, SubscriptionId = "sub-start-usage", ProviderName = "systemcenter", ServiceType = "VirtualMachine", ResourceId = "vm-2",
                StartTime = today.AddDays(-1).AddHours(5), EndTime = today.AddDays(-1).AddHours(6),
                Properties = new Dictionary<string, string> { { "VMId", "vm-2" } }, Resources = new Dictionary<string, string> { { "CPU-Allocated", "3" } }
            });
            // Done only when all six effects are visible: the daily row, the usage hourly row, the
            // dispatched mail, the suspended expiring subscription, the synced add-on and the
            // filled co-admins.
            bool Done()
            {
                using (var db = new BillingDbContext(ConnectionString))
                    return db.BillingDailyRecords.Any(r => r.SubscriptionId == "sub-start-daily") && db.BillingHourlyRecords.Any(r => r.SubscriptionId == "sub-start-usage")
                        && Dispatched("Started") && WapState("sub-start-expiry") == SubscriptionState.Suspended && db.SubscriptionAddOns.Any(a => a.SubscriptionId == "sub-start-usage")
                        && db.Subscriptions.Any(sub => sub.SubscriptionId == "sub-start-usage" && sub.CoAdminIds != null);
            }

            List<ReceivedMail> mails;
            // The record and event are added under the shared WAP lock, so the usage service
            // serves them during the run.
            lock (WapStore.Sync) { WapStore.UsageRecords.Add(usage); WapStore.AddOnEvents.Add(addOnEvent); }
            try
            {
                // All five jobs are switched on, including the usage events job that handles the
                // add-on event.
                mails = Run(Done, new[] { "BillingDailyAggregator", "Enabled", "true" }, new[] { "UsageProcessor", "Enabled", "true" },
                    new[] { "SubscriptionStateProcessor", "Enabled", "true" }, new[] { "EmailDispatchQueueProcessor", "Enabled", "true" }, new[] { "UsageEventsProcessor", "Enabled", "true" });
            }
            finally
            {
                // Removed in finally, even when Run throws, so no later test receives them.
                lock (WapStore.Sync) { WapStore.UsageRecords.Remove(usage); WapStore.AddOnEvents.Remove(addOnEvent); }
            }

            using (var db = new BillingDbContext(ConnectionString))
            {
                // 2 units: the one hourly record merged into its day.
                Assert.Equal(2, db.BillingDailyRecords.Single(r => r.SubscriptionId == "sub-start-daily").Units);
                // 3 units: the CPU-Allocated value of the usage record.
                Assert.Equal(3, db.BillingHourlyRecords.Single(r => r.SubscriptionId == "sub-start-usage").Units);
            }
            Assert.True(Dispatched("Started"));
            // The SMTP server actually received the queued mail, beyond its status change.
            Assert.Contains(mails, m => m.Data.Contains("Subject: Started"));
            Assert.Equal(SubscriptionState.Suspended, WapState("sub-start-expiry"));
            // Only the expiring subscription is suspended; the usage one stays Enabled.
            Assert.Equal(SubscriptionState.Enabled, WapState("sub-start-usage"));
            // The add-on event synced the subscription's add-on from WAP into billing, and the general tasks (always started) its co-admins.
            using (var db = new BillingDbContext(ConnectionString))
            {
                Assert.Equal("Start add-on", db.SubscriptionAddOns.Single(a => a.SubscriptionId == "sub-start-usage").AddOnName);
                // The co-admins are stored as a JSON array of the WAP co-admin names.
                Assert.Equal("[\"co@example.test\"]", db.Subscriptions.Single(sub => sub.SubscriptionId == "sub-start-usage").CoAdminIds);
            }
        }

        [Fact]
        public void NoArgument_AProcessorTheSettingsDisableWritesNothing()
        {
            // Its own subscription id, so rows from the other test never match.
            HourlyRecord("sub-start-off");
            QueueMail("Daily aggregation off");

            // Done once the mail is dispatched by the one job left on; UsageEventsProcessor is not
            // named here, so whatever value an earlier test stored in the shared database still
            // applies.
            Run(() => Dispatched("Daily aggregation off"), new[] { "BillingDailyAggregator", "Enabled", "false" }, new[] { "UsageProcessor", "Enabled", "false" },
                new[] { "SubscriptionStateProcessor", "Enabled", "false" }, new[] { "EmailDispatchQueueProcessor", "Enabled", "true" });

            // The mail job ran; the daily aggregator, off, left the hour unmerged.
            Assert.True(Dispatched("Daily aggregation off"));
            using (var db = new BillingDbContext(ConnectionString))
            {
                // No daily row was written for the hour.
                Assert.False(db.BillingDailyRecords.Any(r => r.SubscriptionId == "sub-start-off"));
                // The hour is also still unprocessed.
                Assert.False(db.BillingHourlyRecords.Single(r => r.SubscriptionId == "sub-start-off").IsProcessed);
            }
        }
    }
}
