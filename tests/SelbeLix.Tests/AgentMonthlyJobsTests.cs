/*
 * Runs the agent's background jobs one at a time against a shared billing database and checks the
 * rows each one writes. A test saves its input rows through Add or its own BillingDbContext, uses
 * StateManager to set the stored state of the job that runs ahead of the one under test, calls
 * DoProcessing once, and reads the results back through a fresh context. The class fixture creates
 * the database once for the whole class and adds one metered price that most tests reference
 * through PricingId. Every test uses its own subscription ids so its Single queries match only its
 * own rows. SetAppSetting edits shared seeded settings, so the tests that call it put the values
 * back in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Billing.WAP.Alerts.Mappers;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.AgentService;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Agent;
using SelbeLix.WAP.Billing.UsageAggregator;
using SelbeLix.WAP.Billing.UsageAggregator.Alerts;
using SelbeLix.WAP.Billing.UsageAggregator.Processors;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.AzureStack;
using SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using Xunit;

namespace SelbeLix.Tests
{
    // The agent's monthly jobs, invoice generation, user invoices, minimum monthly fee, billing events,
    // Azure Stack quota roll-ups and alert rules on PostgreSQL, each run once through its
    // DoProcessing, and the agent's stored commands run by its command processor; each test sets the
    // job states and settings it reads (restoring shared settings) and uses its own rows.
    public class AgentMonthlyJobsTests : IClassFixture<AgentMonthlyJobsTests.Database>
    {
        /// <summary>
        /// This name differs from the general tasks test's database, so the two classes never work
        /// on the same database.
        /// </summary>
        private const string DbName = "selbelix_test_agentjobs";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";

        // Migrated and seeded once, with one metered price (in place before the jobs' price cache loads).
        public class Database
        {
            /// <summary>
            /// Id of the vm/compute/cpu-hours price; tests put it in MeteredResourcePricingDataId
            /// so their usage rows have a price.
            /// </summary>
            public readonly long PricingId;
            /// <summary>
            /// Lowest-Id pricing profile of the seeded database; new subscriptions and prices are
            /// attached to it.
            /// </summary>
            public readonly int ProfileId;

            /// <summary>
            /// xUnit builds this fixture once for the class and hands the same instance to each
            /// test's constructor.
            /// </summary>
            public Database()
            {
                Assert.True(BillingTestDatabase.Create(DbName, out var error), error);
                using (var db = new BillingDbContext(ConnectionString))
                {
                    ProfileId = db.PricingProfiles.OrderBy(p => p.Id).First().Id;
                    var pricing = db.MeteredResourcePricing.Add(new MeteredResourcePricingData
                    {
                        PricingProfileId = ProfileId, ProviderName = "vm", ServiceType = "compute", MeteredResourceName = "cpu-hours", MonthlyUnitPrice = 730m,
                        UnitMultiplier = 1, UnitMultiplierFormula = "1", EffectiveStartDate = new DateTime(2000, 1, 1), EffectiveEndDate = new DateTime(2100, 1, 1), IsCollectionEnabled = true
                    });
                    db.SaveChanges();
                    // Read after SaveChanges, because the database generates the key during the
                    // save.
                    PricingId = pricing.Id;
                }
            }
        }

        private readonly Database _database;
        /// <summary>
        /// xUnit creates a new instance of the class for every test, so each test gets its own
        /// factory over the same connection string.
        /// </summary>
        private readonly CABillingRepoFactory _repoFactory = new CABillingRepoFactory(PersistenceFactoryForBillingAgent.GetDatabaseSettingFromConnectionString(ConnectionString));

        public AgentMonthlyJobsTests(Database database)
        {
            _database = database;
        }

        /// <summary>
        /// The settings object is built on an empty reader and then given the common job values; a
        /// batch size of 100000 lets one run read every row the test adds.
        /// </summary>
        private static T Settings<T>(Func<SettingsReader, T> create) where T : JobProcessorBaseSettings
        {
            var settings = create(new SettingsReader(new List<IAppSettingData>()));
            settings.Enabled = "true";
            settings.ReadBatchSize = "100000";
            settings.PollingIntervalSeconds = "60";
            settings.ErrorBackoffIntervalSeconds = "30";
            settings.IsMasterExpirationInSeconds = "60";
            return settings;
        }

        /// <summary>
        /// Each call opens and saves its own context, so the record is committed before a job runs,
        /// and the same object is returned with its generated key filled in.
        /// </summary>
        private T Add<T>(T record) where T : class
        {
            using (var db = new BillingDbContext(ConnectionString))
            {
                db.Set<T>().Add(record);
                db.SaveChanges();
            }
            return record;
        }

        [Fact]
        public void MonthlyAggregator_MergesADailyRecordIntoItsMonth()
        {
            // The day is three days back, which is older than the one-day catch-up window set
            // below, so the monthly aggregator does not hold it back.
            var day = DateTime.UtcNow.Date.AddDays(-3);
            Add(new BillingDailyData("sub-monthly", "vm", "compute", "vm-1", "cpu-hours", day, day.AddDays(1))
            {
                MeteredResourcePricingDataId = _database.PricingId, Count = 1, Units = 10, BillableUnits = 10, Cost = 10m, BillableCost = 10m, CreatedTime = DateTime.UtcNow
            });
            var state = new StateManager(_repoFactory);
            // Sets the stored state of the daily aggregator, which runs ahead of this job, to
            // usage id 0 and the current time.
            state.UpdateUsageState(BillingDailyAggregator.StateName, 0, DateTime.UtcNow);
            var settings = Settings(sr => new BillingMonthlyAggregatorSettings(sr));
            settings.DailyUsageCatchupDays = "1";

            Assert.True(new BillingMonthlyAggregator(settings, "test|1", state, null, _repoFactory).DoProcessing().Result);

            using (var db = new BillingDbContext(ConnectionString))
            {
                var monthly = db.BillingMonthlyRecords.Single(r => r.SubscriptionId == "sub-monthly");
                // The merged record starts on the first day of the daily record's month.
                Assert.Equal(new DateTime(day.Year, day.Month, 1), monthly.StartTime);
                Assert.Equal(10, monthly.Units);
                // The daily record is flagged IsProcessed, so a later run does not merge it into
                // the month a second time.
                Assert.True(db.BillingDailyRecords.Single(r => r.SubscriptionId == "sub-monthly").IsProcessed);
            }
        }

        [Fact]
        public void MonthlyAggregator_AddsADayToTheUsageCostNotToTheMinimumFee()
        {
            var day = DateTime.UtcNow.Date.AddDays(-3);
            var month = new DateTime(day.Year, day.Month, 1);
            // A separate price under its own resource name carries a 10 minimum monthly fee
            // without changing the fixture's cpu-hours price.
            var pricing = Add(new MeteredResourcePricingData
            {
                PricingProfileId = _database.ProfileId, ProviderName = "vm", ServiceType = "compute", MeteredResourceName = "min-fee-hours", MonthlyUnitPrice = 730m, MinimumMonthlyFee = 10m,
                UnitMultiplier = 1, UnitMultiplierFormula = "1", EffectiveStartDate = new DateTime(2000, 1, 1), EffectiveEndDate = new DateTime(2100, 1, 1), IsCollectionEnabled = true
            });
            // The month so far has a usage cost of 3 but is billed 10, the minimum fee.
            Add(new BillingMonthlyData("sub-minfee", "vm", "compute", "vm-1", "min-fee-hours", month, day)
            {
                MeteredResourcePricingDataId = pricing.Id, Count = 1, Units = 3, BillableUnits = 3, Cost = 10m, UsageCost = 3m, BillableCost = 10m, CreatedTime = DateTime.UtcNow
            });
            // The new day adds 2 to the usage cost.
            Add(new BillingDailyData("sub-minfee", "vm", "compute", "vm-1", "min-fee-hours", day, day.AddDays(1))
            {
                MeteredResourcePricingDataId = pricing.Id, Count = 1, Units = 2, BillableUnits = 2, Cost = 2m, BillableCost = 2m, CreatedTime = DateTime.UtcNow
            });
            var state = new StateManager(_repoFactory);
            state.UpdateUsageState(BillingDailyAggregator.StateName, 0, DateTime.UtcNow);
            var settings = Settings(sr => new BillingMonthlyAggregatorSettings(sr));
            settings.DailyUsageCatchupDays = "1";

            Assert.True(new BillingMonthlyAggregator(settings, "test|1", state, null, _repoFactory).DoProcessing().Result);

            using (var db = new BillingDbContext(ConnectionString))
            {
                var monthly = db.BillingMonthlyRecords.Single(r => r.SubscriptionId == "sub-minfee");
                // The usage cost becomes 3 + 2 = 5, and since 5 is still below the 10 minimum fee,
                // the billable cost stays 10 rather than rising to 12.
                Assert.Equal(5m, monthly.UsageCost);
                Assert.Equal(10m, monthly.BillableCost);
            }
        }

        [Fact]
        public void MonthlySummaryAggregator_SummarisesAMonthlyRecordPerResource()
        {
            // First day of the current UTC month, computed in the same way as in the general tasks
            // test.
            var month = DateTime.UtcNow.Date.AddDays(1 - DateTime.UtcNow.Day);
            Add(new BillingMonthlyData("sub-summary", "vm", "compute", "vm-1", "cpu-hours", month, month.AddDays(1))
            {
                MeteredResourcePricingDataId = _database.PricingId, Count = 1, Units = 10, BillableUnits = 10, Cost = 10m, BillableCost = 10m, UsageCost = 10m, CreatedTime = DateTime.UtcNow
            });
            var state = new StateManager(_repoFactory);
            // The monthly aggregator's state is set to the start of the next month, so the whole
            // current month counts as covered upstream.
            state.UpdateUsageState(BillingMonthlyAggregator.StateName, 0, month.AddMonths(1));

            Assert.True(new BillingMonthlySummaryAggregator(Settings(sr => new BillingMonthlySummaryAggregatorSettings(sr)), "test|1", state, null, _repoFactory).DoProcessing().Result);

            using (var db = new BillingDbContext(ConnectionString))
            {
                var summary = db.BillingMonthlyResourceSummaries.Single(r => r.SubscriptionId == "sub-summary");
                Assert.Equal(month, summary.StartTime);
                Assert.Equal(10, summary.Units);
                Assert.True(db.BillingMonthlyRecords.Single(r => r.SubscriptionId == "sub-summary").IsProcessed);
            }
        }

        [Fact]
        public void InvoiceMonthlyDataGenerator_InvoicesAFinishedMonthsSummary()
        {
            // A month long past, so the invoice generator treats it as finished.
            var month = new DateTime(2001, 1, 1);
            using (var db = new BillingDbContext(ConnectionString))
            {
                db.Subscriptions.Add(new SubscriptionData
                {
                    SubscriptionId = "sub-invoice", SubscriptionName = "Invoiced", AdminId = "ivy@example.test", PricingProfileId = _database.ProfileId,
                    CreatedTime = month, UpdatedTime = month, QuotaUpdatedTime = month, DeletedTime = month, OneTimeFeeExpiryDate = month
                });
                db.SaveChanges();
            }
            Add(new BillingMonthlyResourceSummaryData
            {
                SubscriptionId = "sub-invoice", ProviderName = "vm", ServiceType = "compute", MeteredResourceName = "cpu-hours", MeteredResourcePricingDataId = _database.PricingId,
                Count = 1, Units = 10, BillableUnits = 10, Cost = 10m, BillableCost = 10m, UsageCost = 10m, StartTime = month, EndTime = month.AddMonths(1).AddSeconds(-1), CreatedTime = DateTime.UtcNow
            });
            var state = new StateManager(_repoFactory);
            // The summary aggregator's state is set to the 10th of the following month
            // (AddMonths(1) reaches the 1st, AddDays(9) reaches the 10th), which places it past
            // the end of the invoiced month.
            state.UpdateUsageState(BillingMonthlySummaryAggregator.StateName, 0, month.AddMonths(1).AddDays(9));
            var reader = new SettingsReader(new List<IAppSettingData>());

            new InvoiceMonthlyDataGenerator(Settings(sr => new InvoiceMonthlyDataGeneratorSettings(sr)), new NotificationsSettings(reader), new CoreSettings(reader), "test|1", state, null, _repoFactory)
                .DoProcessing().Wait();

            using (var db = new BillingDbContext(ConnectionString))
            {
                var invoice = db.BillingInvoices.Single(i => i.SubscriptionId == "sub-invoice");
                Assert.Equal(month, invoice.InvoiceStartTime);
                Assert.Equal("ivy@example.test", invoice.AccountUserId);
                // The 10 cost of the summary row comes out as one line item of 10 on the new
                // invoice.
                Assert.Contains(db.InvoiceLineItems.ToList(), l => l.InvoiceId == invoice.Id && l.Amount == 10m);
            }
        }

        [Fact]
        public void AlertRulesProcessor_RaisesANotificationForAUsageRuleThatMatches()
        {
            long ruleId;
            using (var db = new BillingDbContext(ConnectionString))
            {
                var now = DateTime.UtcNow;
                db.Subscriptions.Add(new SubscriptionData
                {
                    SubscriptionId = "sub-alert", SubscriptionName = "Alerted", AdminId = "al@example.test", PricingProfileId = _database.ProfileId,
                    CreatedTime = now, UpdatedTime = now, QuotaUpdatedTime = now, DeletedTime = now, OneTimeFeeExpiryDate = now
                });
                // The rule is built through the same mapper that converts an incoming
                // usage-exceeds rule; a Value of -1 means any cost, including zero, exceeds it.
                var rule = new AlertRuleData(UsageExceedsRuleMapper.MapToAlertRule(new NotificationRuleIn
                {
                    DisplayName = "Any cost", Applicability = "CurrentMonth", SubscriptionId = "sub-alert", UserId = "al@example.test", IsEnabled = true,
                    NotificationEmails = "ops@example.test", RuleParams = new Dictionary<string, string> { { "Value", "-1" } }
                }));
                // A NextCheck five minutes in the past makes the rule due on this run.
                rule.NextCheck = now.AddMinutes(-5);
                db.AlertRules.Add(rule);
                db.SaveChanges();
                ruleId = rule.Id;
            }
            var settings = Settings(sr => new AlertRulesProcessorSettings(sr));

            new AlertRulesProcessor(settings, new NotificationsSettings(new SettingsReader(new List<IAppSettingData>())), "test|1", new StateManager(_repoFactory), null, _repoFactory)
                .DoProcessing().Wait();

            using (var db = new BillingDbContext(ConnectionString))
            {
                // After the check, NextCheck is moved into the future, so the rule is not checked
                // again at once.
                Assert.True(db.AlertRules.Single(r => r.Id == ruleId).NextCheck > DateTime.UtcNow);
                Assert.Contains(db.Notifications.ToList(), n => n.SubscriptionID == "sub-alert");
            }
        }

        [Fact]
        public void AgentCommandProcessor_RunsTheStoredStartAndStopCommands()
        {
            // Both commands are addressed to this machine's computer name and start as Created, so
            // the command processor picks them up.
            var start = Add(new AgentCommandData { Name = "StartAllProcessors", AgentComputerName = UsageAggregatorMain.ComputerName, Status = CommandStatusEnum.Created });
            var stop = Add(new AgentCommandData { Name = "StopAllProcessors", AgentComputerName = UsageAggregatorMain.ComputerName, Status = CommandStatusEnum.Created });
            // The aggregator is created and initialised first, because the stored commands start
            // and stop its processors.
            var aggregator = new UsageAggregatorMain("test", _repoFactory, isDbInitialized: true);
            aggregator.InitializeCore();

            new AgentCommandProcessor(aggregator, _repoFactory).ProcessEventsHandlerAsync().Wait();

            using (var db = new BillingDbContext(ConnectionString))
            {
                Assert.Equal(CommandStatusEnum.CompletedSuccess, db.AgentCommands.Single(c => c.Id == start.Id).Status);
                Assert.Equal("Started All Processors", db.AgentCommands.Single(c => c.Id == start.Id).Result);
                Assert.Equal("Stopped All Processors", db.AgentCommands.Single(c => c.Id == stop.Id).Result);
                // The agent ends up Stopped, which shows that the stop command, added second, ran
                // after the start command.
                Assert.Equal(AgentStatusEnum.Stopped, db.Agents.Single(a => a.ComputerName == UsageAggregatorMain.ComputerName).Status);
            }
        }

        [Fact]
        public void MinimumMonthlyFeeAggregator_AddsThisMonthsFeeForAProfileThatAppliesIt()
        {
            var past = new DateTime(2001, 1, 1);
            // The profile applies a minimum monthly fee of 31.
            var profile = Add(new PricingProfileData { ProfileName = "Minimum fee", MonthlyFee = 31m, IsMinimumMonthlyFeeApplicable = true, ISOCurrencySymbol = "USD", CurrencySymbol = "$" });
            Add(new SubscriptionData
            {
                SubscriptionId = "sub-mmf", SubscriptionName = "Minimum", AdminId = "mo@example.test", PricingProfileId = profile.Id,
                CreatedTime = past, UpdatedTime = past, QuotaUpdatedTime = past, DeletedTime = past, OneTimeFeeExpiryDate = past
            });
            // The only existing fee row covers 30 days in a long-past month, so the aggregator has
            // no row yet for the current month.
            Add(new SubscriptionMinimumMonthlyFeeData { SubscriptionId = "sub-mmf", AdminId = "mo@example.test", PricingProfileId = profile.Id, StartTime = past, EndTime = past.AddDays(30), CreatedTime = past, SubscriptionUpdatedTime = past });

            new MinimumMonthlyFeeAggregator(Settings(sr => new MinimumMonthlyFeeAggregatorSettings(sr)), new NotificationsSettings(new SettingsReader(new List<IAppSettingData>())), "test|1", new StateManager(_repoFactory), null, _repoFactory)
                .DoProcessing().Wait();

            using (var db = new BillingDbContext(ConnectionString))
            {
                var month = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);
                // A new row starting on the first of the current UTC month carries the profile's
                // 31 fee.
                Assert.Equal(31m, db.SubscriptionMinimumMonthlyFeeData.Single(f => f.SubscriptionId == "sub-mmf" && f.StartTime == month).MinimumMonthlyFee);
            }
        }

        [Fact]
        public void UserInvoiceAggregator_GroupsAUsersInvoicesIntoOneUserInvoice()
        {
            var month = new DateTime(DateTime.UtcNow.Year, DateTime.UtcNow.Month, 1);
            Add(new SubscriptionData
            {
                SubscriptionId = "sub-user", SubscriptionName = "User", AdminId = "una@example.test", PricingProfileId = _database.ProfileId,
                CreatedTime = month, UpdatedTime = month, QuotaUpdatedTime = month, DeletedTime = month, OneTimeFeeExpiryDate = month
            });
            // A subscription invoice for the current month, which the user invoice aggregator is
            // expected to group under its AccountUserId.
            var invoice = Add(new BillingInvoiceData
            {
                SubscriptionId = "sub-user", SubscriptionName = "User", AccountUserId = "una@example.test", ISOCurrencySymbol = "USD", CurrencySymbol = "$",
                InvoiceStartTime = month, InvoiceEndTime = month.AddMonths(1).AddSeconds(-1), InvoiceCreatedTime = month
            });
            // The line item is 5 × 2.5 = 12.5.
            Add(new BillingInvoiceLineItemData { InvoiceId = invoice.Id, Description = "cpu-hours", Quantity = 5, UnitPrice = 2.5m, Amount = 12.5m, ServiceType = "compute", Provider = "vm", MeteredResourcePricingDataId = _database.PricingId, StartTime = month, EndTime = month.AddMonths(1).AddSeconds(-1), CreatedTime = month });
            Add(new BillingMonthlyData("sub-user", "vm", "compute", "vm-1", "cpu-hours", month, month.AddDays(1))
            {
                MeteredResourcePricingDataId = _database.PricingId, Count = 1, Units = 5, BillableUnits = 5, Cost = 12.5m, BillableCost = 12.5m, UsageCost = 12.5m, CreatedTime = month, IsProcessed = true
            });
            var state = new StateManager(_repoFactory);
            // The invoice generator's state is set to the start of the month, the job the user
            // invoice aggregator runs after.
            state.UpdateUsageState(InvoiceMonthlyDataGenerator.StateName, 0, month);
            var reader = new SettingsReader(new List<IAppSettingData>());
            // Switches invoice generation to per-user mode and turns on invoice emails, which
            // IsNotifiedToUser is checked against below.
            SetAppSetting("InvoiceMonthlyDataGenerator", "InvoiceGeneration", "User");
            SetAppSetting("InvoiceEmailNotification", "IsEmailNotificationEnabledForInvoices", "True");
            // The invoice PDF carries the company logo from this setting.
            var logo = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "selbelix-agent-logo.png");
            // Writes a 1×1 PNG to the temp folder so the logo path points at an image that exists.
            using (var image = new SixLabors.ImageSharp.Image<SixLabors.ImageSharp.PixelFormats.Rgba32>(1, 1)) SixLabors.ImageSharp.ImageExtensions.SaveAsPng(image, logo);
            var seededLogo = SetAppSetting("InvoicePdf", "CompanyLogoPath", logo);
            try
            {
                new UserInvoiceAggregator(Settings(sr => new UserInvoiceAggregatorSettings(sr)), new NotificationsSettings(reader), new CoreSettings(reader), "test|1", state, null, _repoFactory)
                    .DoProcessing().Wait();
            }
            finally
            {
                // The generation mode and the email flag are written back as fixed values, while
                // the logo path gets the value that SetAppSetting returned.
                SetAppSetting("InvoiceMonthlyDataGenerator", "InvoiceGeneration", "Subscription");
                SetAppSetting("InvoiceEmailNotification", "IsEmailNotificationEnabledForInvoices", "False");
                SetAppSetting("InvoicePdf", "CompanyLogoPath", seededLogo);
            }

            using (var db = new BillingDbContext(ConnectionString))
            {
                var userInvoice = db.BillingUserInvoices.Single(i => i.AccountUserId == "una@example.test");
                Assert.Equal(month, userInvoice.InvoiceStartTime);
                // The hours are spread over the one valid day and priced at the monthly unit price: 5 / 24 * 730.
                Assert.Equal(Math.Round(5m / 24 * 730, 2), Math.Round(db.UserInvoiceLineItems.Where(l => l.UserInvoiceId == userInvoice.Id).Sum(l => l.Amount), 2));
                Assert.True(userInvoice.IsNotifiedToUser);
                // The source invoice is flagged as grouped, so it is not folded into a user
                // invoice again.
                Assert.True(db.BillingInvoices.Single(i => i.Id == invoice.Id).IsUserInvoicesGrouped);
            }
        }

        [Fact]
        public void BillingEventsProcessor_SkipsAnOvertakenEventAndQueuesAPowerOffForTheLatest()
        {
            var properties = new Dictionary<string, string> { { "SubscriptionId", "sub-events" }, { "VMId", "vm-7" }, { "VMName", "low-credit-vm" } };
            // A local helper that saves a New low-credit decommission event for the same VM,
            // created the given number of minutes ago.
            BillingEventData Event(int minutesAgo) => Add(new BillingEventData
            {
                SubscriptionId = "sub-events", ProviderName = "vconnect", ResourceType = "vm", ResourceId = "vm-7", EventType = BillingEventType.ResourceLowCreditDecommission,
                Status = BillingEventStatus.New, CustomProperties = properties, CreatedTime = DateTime.UtcNow.AddMinutes(-minutesAgo)
            });
            // Both events are older than the 15-minute buffer set below; the 30-minute one is
            // overtaken by the 20-minute one for the same resource.
            var older = Event(30);
            var latest = Event(20);
            var vconnect = new[] { "VConnectApiEndpoint", "VConnectApiUsername", "VConnectApiPassword" };
            // Points the VConnect settings at a local port and keeps each old value in the same
            // order as the keys, so the finally block can put them back by index.
            var seeded = vconnect.Select((key, i) => SetAppSetting("VConnectAPI", key, new[] { "http://127.0.0.1:9", "admin", "secret" }[i])).ToList();
            var settings = Settings(sr => new BillingEventsProcessorSettings(sr));
            settings.EventProcessBufferTimeInMinutes = 15;
            try
            {
                new BillingEventsProcessor(settings, "test|1", new StateManager(_repoFactory), null, _repoFactory).DoProcessing().Wait();
            }
            finally
            {
                for (var i = 0; i < vconnect.Length; i++) SetAppSetting("VConnectAPI", vconnect[i], seeded[i]);
            }

            using (var db = new BillingDbContext(ConnectionString))
            {
                var skipped = db.BillingEvents.Single(e => e.EventId == older.EventId);
                Assert.Equal(BillingEventStatus.Skip, skipped.Status);
                // The skip note counts the newer events for the same resource, here the single
                // later event.
                Assert.Contains("1 new events", skipped.Notes);
                Assert.Equal(BillingEventStatus.Processed, db.BillingEvents.Single(e => e.EventId == latest.EventId).Status);
                // Exactly one deployment trigger, the power-off, is queued, and only for the
                // latest event.
                Assert.Single(db.DeploymentTriggers.Where(t => t.EventId == latest.EventId).ToList());
            }
        }

        [Fact]
        public void AzureStackQuotaAggregators_KeepTheDaysLastHourlyReadingForTheDayAndMonth()
        {
            var day = DateTime.UtcNow.Date.AddDays(-5);
            // Two hourly readings, at 1:00 and 2:00, that consume 3 and then 5 of the 10 quota.
            foreach (var hour in new[] { 1, 2 })
                Add(new AzureStackQuotaHourlyData("sub-quota", "qa@example.test", "Microsoft.Compute.Admin", "cores", "Cores", day.AddHours(hour), day.AddHours(hour + 1))
                {
                    MaxQuota = 10, ConsumedQuota = hour == 1 ? 3 : 5, UnitDisplayName = "Count", CreatedTime = DateTime.UtcNow
                });
            var reader = new SettingsReader(new List<IAppSettingData>());
            var state = new StateManager(_repoFactory);
            var monthly = Settings(sr => new AzureStackQuotaMonthlyAggregatorSettings(sr));
            monthly.DailyQuotaCatchupDays = "1";

            // The daily and then the monthly aggregator run with the same StateManager, so the
            // monthly run sees the daily record the first run wrote.
            new AzureStackQuotaDailyAggregator(Settings(sr => new AzureStackQuotaDailyAggregatorSettings(sr)), new CoreSettings(reader), "test|1", state, null, _repoFactory).DoProcessing().Wait();
            new AzureStackQuotaMonthlyAggregator(monthly, new CoreSettings(reader), "test|1", state, null, _repoFactory).DoProcessing().Wait();

            using (var db = new BillingDbContext(ConnectionString))
            {
                var daily = db.AzureStackQuotaDailyRecords.Single(r => r.SubscriptionId == "sub-quota");
                Assert.Equal(day, daily.StartTime);
                // The day keeps its last hourly reading, 5, rather than the first, 3, or the sum,
                // 8.
                Assert.Equal(5, daily.ConsumedQuota);
                var month = db.AzureStackQuotaMonthlyRecords.Single(r => r.SubscriptionId == "sub-quota");
                // The monthly record starts on the first day of that day's month.
                Assert.Equal(day.AddDays(1 - day.Day), month.StartTime);
                Assert.Equal(5, month.ConsumedQuota);
            }
        }

        [Fact]
        public void AzureStackQuotaMonthlyAggregator_HoldsBackADayNewerThanTheCatchupCutoff()
        {
            var today = DateTime.UtcNow.Date;
            var state = new StateManager(_repoFactory);
            // Marks the daily quota aggregator as having run up to now.
            state.UpdateState(AzureStackQuotaDailyAggregator.StateName, DateTime.UtcNow);
            var monthly = Settings(sr => new AzureStackQuotaMonthlyAggregatorSettings(sr));
            monthly.DailyQuotaCatchupDays = "1";
            // A record dated today, which is newer than the one-day catch-up cutoff.
            var record = Add(new AzureStackQuotaDailyData("sub-quota-today", "qt@example.test", "Microsoft.Compute.Admin", "cores", "Cores", today, today.AddDays(1).AddSeconds(-1))
            {
                MaxQuota = 10, ConsumedQuota = 4, UnitDisplayName = "Count", CreatedTime = DateTime.UtcNow
            });
            // A day three days back under another subscription, old enough to fall before the
            // cutoff.
            Add(new AzureStackQuotaDailyData("sub-quota-older", "qt@example.test", "Microsoft.Compute.Admin", "cores", "Cores", today.AddDays(-3), today.AddDays(-2).AddSeconds(-1))
            {
                MaxQuota = 10, ConsumedQuota = 2, UnitDisplayName = "Count", CreatedTime = DateTime.UtcNow
            });
            try
            {
                new AzureStackQuotaMonthlyAggregator(monthly, new CoreSettings(new SettingsReader(new List<IAppSettingData>())), "test|1", state, null, _repoFactory).DoProcessing().Wait();

                using (var db = new BillingDbContext(ConnectionString))
                {
                    Assert.Empty(db.AzureStackQuotaMonthlyRecords.Where(r => r.SubscriptionId == "sub-quota-today").ToList());
                    // The monthly state's LastUsageId stays below today's record Id, so a later
                    // run still picks that record up.
                    Assert.True(state.GetState(AzureStackQuotaMonthlyAggregator.StateName).LastUsageId < record.Id);
                }
            }
            finally
            {
                // Removed, so the held-back day does not hold back the other tests' records.
                using (var db = new BillingDbContext(ConnectionString))
                {
                    db.AzureStackQuotaDailyRecords.Remove(db.AzureStackQuotaDailyRecords.Single(r => r.Id == record.Id));
                    db.SaveChanges();
                }
            }
        }

        // Sets a seeded app setting and returns its old value.
        private static string SetAppSetting(string group, string key, string value)
        {
            using (var db = new BillingDbContext(ConnectionString))
            {
                // Single throws unless exactly one seeded row matches the group and key, so this
                // only edits settings that already exist.
                var setting = db.AppSettings.Single(s => s.Group == group && s.Key == key);
                var old = setting.Value;
                setting.Value = value;
                db.SaveChanges();
                return old;
            }
        }
    }
}
