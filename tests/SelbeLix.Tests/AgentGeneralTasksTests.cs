/*
 * Runs the agent's general tasks processor once against a newly created billing database and
 * checks the daily cost summary rows it writes. The test saves a subscription and a running
 * summary for the current month, then builds the processor from settings objects whose values are
 * assigned directly. It adds the database connection values to the process-wide KeyValueDataStore
 * only for the length of the run, because the summary generator connects through that store rather
 * than through the repository factory. Afterwards a fresh BillingDbContext reads back what the
 * processor saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.UsageAggregator;
using SelbeLix.WAP.Billing.UsageAggregator.Processors;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using SelbeLix.WAP.Common;
using Xunit;

namespace SelbeLix.Tests
{
    // The agent's general tasks job on PostgreSQL, run once: its daily cost summary (the billing
    // history queries with DefaultIfEmpty) is written from this month's running summary.
    public class AgentGeneralTasksTests
    {
        private const string DbName = "selbelix_test_agentgeneral";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";

        [Fact]
        public void GeneralTasks_WriteTheDailyCostSummaryUpToToday()
        {
            // When Create returns false, its error text becomes the assertion message, so a failed
            // setup says why.
            Assert.True(BillingTestDatabase.Create(DbName, out var error), error);
            var today = DateTime.UtcNow.Date;
            // Steps back to the first day of the current month: on the 17th, AddDays(1 - 17) moves
            // back 16 days to the 1st.
            var month = today.AddDays(1 - today.Day);
            using (var db = new BillingDbContext(ConnectionString))
            {
                // Takes the lowest-Id pricing profile, so the database must already hold at least
                // one profile, or First throws.
                db.Subscriptions.Add(new SubscriptionData
                {
                    SubscriptionId = "sub-general", SubscriptionName = "General", AdminId = "gus@example.test", PricingProfileId = db.PricingProfiles.OrderBy(p => p.Id).First().Id,
                    CreatedTime = month, UpdatedTime = month, QuotaUpdatedTime = month, DeletedTime = month, OneTimeFeeExpiryDate = month
                });
                // EndTime is one second before the next month starts, so this running summary
                // spans the whole current month.
                db.BillingMonthlyRunningSummaries.Add(new BillingMonthlyRunningSummaryData
                {
                    SubscriptionId = "sub-general", ProviderName = "vm", ServiceType = "compute", MeteredResourceName = "cpu-hours", Count = 1, Units = 10, BillableUnits = 10,
                    Cost = 30m, BillableCost = 30m, UsageCost = 30m, StartTime = month, EndTime = month.AddMonths(1).AddSeconds(-1), CreatedTime = DateTime.UtcNow
                });
                db.SaveChanges();
            }
            // Built from the same connection string as the context above, so the processor's
            // repositories read the rows that were just saved.
            var repoFactory = new CABillingRepoFactory(PersistenceFactoryForBillingAgent.GetDatabaseSettingFromConnectionString(ConnectionString));
            var reader = new SettingsReader(new List<IAppSettingData>());
            // The reader is given no app settings, so these string assignments are the only source
            // of the job's values.
            var settings = new GeneralTasksProcessorSettings(reader) { Enabled = "true", ReadBatchSize = "100", PollingIntervalSeconds = "60", ErrorBackoffIntervalSeconds = "30", IsMasterExpirationInSeconds = "60" };
            var azureStack = new AzureStackUsageRecordProcessorSettings(reader) { IsADFS = "false" };

            // The summary generator opens the app's database as the API does: from the local key-value store (as the RP's installer keeps it).
            var store = new Dictionary<string, string> { { "DatabaseServer", "127.0.0.1" }, { "DatabaseName", DbName }, { "DatabaseUser", "selbelix" }, { "DatabasePassword", "selbelix" } };
            foreach (var setting in store) KeyValueDataStore.Data.Add(new KeyValueSetting(setting.Key, setting.Value));
            try
            {
                // Wait blocks until the asynchronous run ends, and any failure inside it surfaces
                // here wrapped in an AggregateException.
                new GeneralTasksProcessor(settings, new CoreSettings(reader), azureStack, "test|1", new StateManager(repoFactory), null, repoFactory).DoProcessing().Wait();
            }
            finally
            {
                // Runs from finally so the connection values are removed from the shared store
                // even when processing throws, and cannot reach later code in the same process.
                foreach (var key in store.Keys) KeyValueDataStore.Data.Delete(key);
            }

            using (var db = new BillingDbContext(ConnectionString))
            {
                var days = db.DailySummaryCostData.ToList();
                // One distinct StartTime is expected for each day from the 1st through today, so
                // on the 17th there are 17 days, even though the only usage is the monthly running
                // summary.
                Assert.Equal(today.Day, days.Select(d => d.StartTime).Distinct().Count());
                Assert.Contains(days, d => d.StartTime == today);
            }
        }
    }
}
