/*
 * Checks the usage aggregator's jobs and the agent executable against a migrated PostgreSQL test
 * database. The in-process tests build a processor with explicit settings, call DoProcessing once
 * and then read the database back. The process tests copy the built exe into a temp folder with a
 * rewritten config, drive it through redirected standard input and collect its standard output
 * through Finish. Every test shares the one database the class fixture creates before the first
 * test, so rows written by one test stay visible to the others; each test therefore filters by its
 * own subscription id or subject.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.UsageAggregator;
using SelbeLix.WAP.Billing.UsageAggregator.Processors;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using SmtpServer;
using Xunit;

namespace SelbeLix.Tests
{
    // Usage aggregator jobs on PostgreSQL, run once through their DoProcessing, and the
    // agent service exe in its modes.
    public class AgentServiceTests : IClassFixture<AgentServiceTests.MigratedBillingDatabase>
    {
        /// <summary>
        /// The database the fixture creates, named both by ConnectionString and by the config
        /// StartAgent rewrites.
        /// </summary>
        private const string DbName = "selbelix_test_agentsvc";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";

        // The class's database, migrated and seeded once (BillingDbContext initializes a database once per process).
        public class MigratedBillingDatabase
        {
            /// <summary>
            /// xUnit builds this fixture once for the class, before any test runs; if creation
            /// fails, every test fails with the returned error text.
            /// </summary>
            public MigratedBillingDatabase()
            {
                Assert.True(BillingTestDatabase.Create(DbName, out var error), error);
            }
        }

        /// <summary>
        /// Only wraps the connection string in a repository factory; each caller gets a new factory
        /// over the database the fixture already created.
        /// </summary>
        private static CABillingRepoFactory MigratedDatabase()
        {
            return new CABillingRepoFactory(PersistenceFactoryForBillingAgent.GetDatabaseSettingFromConnectionString(ConnectionString));
        }

        [Fact]
        public void EmailDispatchQueue_SendsQueuedMail_AndMarksItDispatched()
        {
            var repoFactory = MigratedDatabase();
            // The item is written and the repository disposed before the processor runs, so the
            // processor reads it through its own connection.
            using (var db = repoFactory.Create())
            {
                // Status New is the state the run picks up; the test later expects it moved to
                // Dispatched.
                db.AddItemToEmailDispatchQueue(new EmailDispatchQueueItem
                {
                    From = "billing@example.test", To = "tenant@example.test", Subject = "Invoice", EmailBody = "<p>Your invoice</p>",
                    ContentType = "text/html", Status = DispatchStatus.New, CreatedTimestamp = DateTime.UtcNow
                });
            }

            // The SMTP server stays up until the assertions on what it received are done.
            using (var smtp = new SmtpStandIn())
            {
                // Built over an empty settings list, with every timing assigned as a string, so
                // nothing here comes from the database.
                var settings = new EmailDispatchQueueProcessorSettings(new SettingsReader(new List<IAppSettingData>()))
                {
                    Enabled = "true", ReadBatchSize = "10", PollingIntervalSeconds = "60", ErrorBackoffIntervalSeconds = "30", IsMasterExpirationInSeconds = "60"
                };
                // SMTP goes to the local server's chosen port without SSL.
                var notifications = new NotificationsSettings { SMTPHost = "127.0.0.1", SMTPPort = smtp.Port.ToString(), SMTPIsSSL = "false" };
                var processor = new EmailDispatchQueueProcessor(settings, notifications, "test|1", new StateManager(repoFactory), null, repoFactory);

                // Wait blocks until the single run ends, so the mail has reached the SMTP server
                // before the assertions.
                processor.DoProcessing().Wait();

                // Assert.Single fails on zero mails and on more than one, so a duplicate send
                // fails here too.
                var mail = Assert.Single(smtp.Received);
                Assert.Equal("tenant@example.test", Assert.Single(mail.To));
                Assert.Contains("Subject: Invoice", mail.Data);
            }

            using (var db = repoFactory.Create())
            {
                // Single holds because no other test in this class queues mail.
                var item = db.GetEmailDispatchQueueItems().Single();
                Assert.Equal(DispatchStatus.Dispatched, item.Status);
                // The dispatch timestamp must be set along with the new status.
                Assert.NotNull(item.DispatchTimestamp);
            }
        }

        [Fact]
        public void DailyAggregator_MergesAnHourlyRecordIntoItsDay_AndMarksItProcessed()
        {
            var repoFactory = MigratedDatabase();
            // Yesterday at 10:00 UTC, whatever the time of the run, so the hour is complete and
            // its day already past.
            var start = DateTime.UtcNow.Date.AddDays(-1).AddHours(10);
            using (var db = new BillingDbContext(ConnectionString))
            {
                // The price cache parses the unit multiplier formula through the JScript evaluator.
                var pricing = db.MeteredResourcePricing.Add(new MeteredResourcePricingData
                {
                    PricingProfileId = 1, ProviderName = "vm", ServiceType = "compute", MeteredResourceName = "cpu-hours", MonthlyUnitPrice = 730m,
                    UnitMultiplier = 1, UnitMultiplierFormula = "2 * 3", EffectiveStartDate = new DateTime(2000, 1, 1), EffectiveEndDate = new DateTime(2100, 1, 1), IsCollectionEnabled = true
                });
                // Saved first so the pricing row has its generated Id before the hourly record
                // refers to it.
                db.SaveChanges();
                // One hour from start with 6 units, the value of the formula 2 * 3 given to the
                // pricing row above.
                db.BillingHourlyRecords.Add(new BillingHourlyData("sub-daily", "vm", "compute", "vm-1", "cpu-hours", start, start.AddHours(1))
                {
                    MeteredResourcePricingDataId = pricing.Id, Count = 1, Units = 6, BillableUnits = 6, AggregatedUnits = 6, CreatedTime = DateTime.UtcNow
                });
                db.SaveChanges();
            }
            var settings = new BillingDailyAggregatorSettings(new SettingsReader(new List<IAppSettingData>()))
            {
                Enabled = "true", ReadBatchSize = "100", PollingIntervalSeconds = "60", ErrorBackoffIntervalSeconds = "30", IsMasterExpirationInSeconds = "60"
            };

            // A successful run returns true; .Result blocks until it has finished.
            Assert.True(new BillingDailyAggregator(settings, "test|1", new StateManager(repoFactory), null, repoFactory).DoProcessing().Result);

            using (var db = new BillingDbContext(ConnectionString))
            {
                // Exactly one daily row for sub-daily: the single hourly record merged into its
                // day.
                var daily = db.BillingDailyRecords.Single(r => r.SubscriptionId == "sub-daily");
                Assert.Equal(6, daily.Units);
                // The daily row starts at midnight of the hour's day; yesterday 10:00 becomes
                // yesterday 00:00.
                Assert.Equal(start.Date, daily.StartTime);
                Assert.True(daily.Cost > 0);
                // The merged hourly record must carry IsProcessed.
                Assert.True(db.BillingHourlyRecords.Single(r => r.SubscriptionId == "sub-daily").IsProcessed);
            }
        }

        // The agent exe, copied beside a config whose DefaultConnection names this class's
        // database (its libraries are found through MONO_PATH in its build folder).
        private static Process StartAgent(string args, bool isWapDeployment = false)
        {
            // Five levels up from the test's output folder, then down into the agent's Debug net48
            // build folder.
            var bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "programs",
                "SelbeLix.WAP.Billing.AgentService", "bin", "Debug", "net48"));
            // One fixed temp folder reused on every start; each copy below overwrites what an
            // earlier start left.
            var folder = Path.Combine(Path.GetTempPath(), "selbelix-agent-test");
            Directory.CreateDirectory(folder);
            const string exe = "SelbeLix.WAP.Billing.AgentService.exe";
            File.Copy(Path.Combine(bin, exe), Path.Combine(folder, exe), true);
            // The csv samples beside the exe are copied too; the simulation-source test expects
            // the three records of the shipped sample.
            foreach (var sample in Directory.GetFiles(bin, "*.csv")) File.Copy(sample, Path.Combine(folder, Path.GetFileName(sample)), true);
            // The billing API (licence features) is the one a test serves on 127.0.0.1; the usage job's first run comes 1 s after the jobs start.
            File.WriteAllText(Path.Combine(folder, exe + ".config"), File.ReadAllText(Path.Combine(bin, exe + ".config"))
                .Replace("Initial Catalog=SelbeLixBilling;", "Initial Catalog=" + DbName + ";")
                .Replace("http://127.0.0.1:8081/", BillingRpConfiguration.BillingMainRpEndpointBaseUri)
                .Replace("\"UsageProcessor.ErrorBackoffIntervalSeconds\" value=\"30\"", "\"UsageProcessor.ErrorBackoffIntervalSeconds\" value=\"1\"")
                .Replace("\"IsWapDeployment\" value=\"true\"", "\"IsWapDeployment\" value=\"" + (isWapDeployment ? "true" : "false") + "\""));
            // Runs the exe under mono with the mode as its argument, inside the temp folder so the
            // rewritten config and the samples are found there.
            var start = new ProcessStartInfo("mono", exe + " " + args)
            {
                WorkingDirectory = folder, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            start.EnvironmentVariables["MONO_PATH"] = bin;
            return Process.Start(start);
        }

        private static string Finish(Process process)
        {
            // Standard output is read asynchronously before the wait, so a full pipe cannot stall
            // the child while the test waits for its exit.
            var output = process.StandardOutput.ReadToEndAsync();
            // Waits two minutes at most; a process still running then fails the test with "no
            // exit".
            Assert.True(process.WaitForExit(120000), "no exit");
            Assert.Equal(0, process.ExitCode);
            // The output is returned only once the exit code has been checked as 0.
            return output.Result;
        }

        [Fact]
        public void CommandLineMode_PrintsItsStartTime_AnswersWithTheElapsedTime_AndStopsOnExit()
        {
            MigratedDatabase();
            using (var process = StartAgent("commandline"))
            {
                // Both commands go in at once, one per line: status first, then exit.
                process.StandardInput.Write("status\nexit\n");
                var output = Finish(process);

                // The start time is matched only as digits, colons and dots, so any duration text
                // of that shape passes.
                Assert.Matches("Started Agent Service in '[0-9:.]+'", output);
                Assert.Matches("Agent Service Running. Elapsed: '[0-9:.]+'", output);
                Assert.Contains("Agent Service Stopped", output);
            }
        }

        [Fact]
        public void SimulationSourceAnsweredNo_ExitsWithNothingWritten()
        {
            MigratedDatabase();
            // Total rows over four tables; the same total before and after shows the No answer
            // left the counts unchanged.
            int Rows()
            {
                using (var db = new BillingDbContext(ConnectionString))
                    return db.Agents.Count() + db.AgentLogs.Count() + db.RawUsageRecords.Count() + db.BillingHourlyRecords.Count();
            }
            var before = Rows();

            using (var process = StartAgent("usesimulationsource"))
            {
                // No refuses the prompt; Finish still demands exit code 0.
                process.StandardInput.Write("no\n");
                var output = Finish(process);

                Assert.Contains("Enter Yes to Proceed or No to exit", output);
                // After trailing whitespace is trimmed, the output must end with Exit!.
                Assert.EndsWith("Exit!", output.Trim());
            }
            Assert.Equal(before, Rows());
        }

        [Fact]
        public void SimulationSourceAnsweredYes_BillsTheShippedSampleUsageForTheListedSubscription()
        {
            MigratedDatabase();
            // A fixed past date for all the subscription's timestamps, so each lies before the
            // usage.
            var past = new DateTime(2001, 1, 1);
            using (var db = new BillingDbContext(ConnectionString))
            {
                // The lowest-id pricing profile; the price and the subscription both use it, so
                // the sample usage finds a price.
                var profile = db.PricingProfiles.OrderBy(p => p.Id).First().Id;
                db.MeteredResourcePricing.Add(new MeteredResourcePricingData
                {
                    PricingProfileId = profile, ProviderName = "systemcenter", ServiceType = "VirtualMachine", MeteredResourceName = "CPU-Allocated", Region = "default",
                    MonthlyUnitPrice = 720m, UnitMultiplier = 1, UnitMultiplierFormula = "1", EffectiveStartDate = past, EffectiveEndDate = new DateTime(2100, 1, 1), IsCollectionEnabled = true
                });
                // The subscription id that the sample usage names.
                db.Subscriptions.Add(new SubscriptionData
                {
                    SubscriptionId = "simulated-subscription-1", SubscriptionName = "Simulated", PricingProfileId = profile,
                    CreatedTime = past, UpdatedTime = past, QuotaUpdatedTime = past, DeletedTime = past, OneTimeFeeExpiryDate = past
                });
                db.SaveChanges();
                // Stored as an app setting, enabling the usage job for the agent, which reads its
                // settings from this database.
                db.AddOrUpdateAppSetting(new AppSettingInfo { Group = "UsageProcessor", Key = "Enabled", Value = "true", LastUpdatedTime = DateTime.UtcNow });
            }
            // The simulated subscription's hourly rows in start order, read through a fresh
            // context on each call.
            List<BillingHourlyData> Rows()
            {
                using (var db = new BillingDbContext(ConnectionString))
                    return db.BillingHourlyRecords.Where(r => r.SubscriptionId == "simulated-subscription-1").OrderBy(r => r.StartTime).ToList();
            }

            // The billing API is served for the agent's whole run and stopped only after the
            // process has exited.
            using (new AzureStackRpTests.BillingApiOnLocalhost(DbName))
            using (var process = StartAgent("usesimulationsource", isWapDeployment: true))
            {
                // yes answers the same prompt the No test refuses, letting the run go on.
                process.StandardInput.Write("yes\n");
                // The aggregator starts its jobs a minute after its start; the usage job then reads the sample's three records.
                for (var wait = Stopwatch.StartNew(); Rows().Count < 3 && wait.Elapsed < TimeSpan.FromMinutes(4);) System.Threading.Thread.Sleep(5000);
                // An empty line (Enter) stops the aggregator, whose output must then contain
                // ShuttingDown.
                process.StandardInput.Write("\n");
                Assert.Contains("ShuttingDown", Finish(process));
            }

            // Each sample record billed once, an hour apart, in the week before the run.
            var rows = Rows();
            // Units in start order: 2, 2 and 4, one row per sample record.
            Assert.Equal(new[] { 2.0, 2.0, 4.0 }, rows.Select(r => r.Units));
            Assert.Equal(rows[0].StartTime.AddHours(1), rows[1].StartTime);
            // Worked number: 2 units at a monthly price of 720 cost 2, i.e. 1 per unit for the
            // hour; the first row also lies within the last eight days.
            Assert.True(rows[0].StartTime > DateTime.UtcNow.AddDays(-8) && rows[0].Cost == 2m);
        }
    }
}
