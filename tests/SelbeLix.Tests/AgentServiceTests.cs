using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.UsageAggregator;
using SelbeLix.WAP.Billing.UsageAggregator.Processors;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using SmtpServer;
using Xunit;

namespace SelbeLix.Tests
{
    // Usage aggregator jobs (043) on PostgreSQL, each run once through its DoProcessing.
    public class AgentServiceTests
    {
        private const string DbName = "selbelix_test_agent";
        private const string ConnectionString = "Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix";

        private static CABillingRepoFactory MigratedDatabase()
        {
            Assert.True(BillingTestDatabase.Create(DbName, out var error), error);
            return new CABillingRepoFactory(PersistenceFactoryForBillingAgent.GetDatabaseSettingFromConnectionString(ConnectionString));
        }

        [Fact]
        public void EmailDispatchQueue_SendsQueuedMail_AndMarksItDispatched()
        {
            var repoFactory = MigratedDatabase();
            using (var db = repoFactory.Create())
            {
                db.AddItemToEmailDispatchQueue(new EmailDispatchQueueItem
                {
                    From = "billing@example.test", To = "tenant@example.test", Subject = "Invoice", EmailBody = "<p>Your invoice</p>",
                    ContentType = "text/html", Status = DispatchStatus.New, CreatedTimestamp = DateTime.UtcNow
                });
            }

            using (var smtp = new SmtpStandIn())
            {
                var settings = new EmailDispatchQueueProcessorSettings(new SettingsReader(new List<IAppSettingData>()))
                {
                    Enabled = "true", ReadBatchSize = "10", PollingIntervalSeconds = "60", ErrorBackoffIntervalSeconds = "30", IsMasterExpirationInSeconds = "60"
                };
                var notifications = new NotificationsSettings { SMTPHost = "127.0.0.1", SMTPPort = smtp.Port.ToString(), SMTPIsSSL = "false" };
                var processor = new EmailDispatchQueueProcessor(settings, notifications, "test|1", new StateManager(repoFactory), null, repoFactory);

                processor.DoProcessing().Wait();

                var mail = Assert.Single(smtp.Received);
                Assert.Equal("tenant@example.test", Assert.Single(mail.To));
                Assert.Contains("Subject: Invoice", mail.Data);
            }

            using (var db = repoFactory.Create())
            {
                var item = db.GetEmailDispatchQueueItems().Single();
                Assert.Equal(DispatchStatus.Dispatched, item.Status);
                Assert.NotNull(item.DispatchTimestamp);
            }
        }
    }
}
