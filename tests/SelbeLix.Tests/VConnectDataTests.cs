using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common;
using Xunit;

namespace SelbeLix.Tests
{
    // vConnect data (055): the repository (VConnectDataContext) on PostgreSQL, own database selbelix_test_vconnect.
    public class VConnectDataTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect", "selbelix", "selbelix");
        static bool _created;

        static VConnectDataContext Repository()
        {
            var repo = (VConnectDataContext)new VConnectRepositoryFactory(DbSetting).Create();
            if (!_created)
            {
                try { DbConfiguration.SetConfiguration(new EntityFramework.PostgreSQL.PgDbConfiguration()); } catch (InvalidOperationException) { }
                repo.Database.Delete();
                // The given migration chain stops at RemoveVSphereConnectionId (its embedded script is not in the
                // source), so the schema comes from the model through EF's automatic migration.
                var config = new DbMigrationsConfiguration<VConnectDataContext> { AutomaticMigrationsEnabled = true, MigrationsNamespace = "SelbeLix.Tests.NoMigrations", MigrationsAssembly = typeof(VConnectDataTests).Assembly };
                config.TargetDatabase = new DbConnectionInfo(VConnectRepositoryFactory.CreateConnectionString(DbSetting), "System.Data.SqlClient");
                new DbMigrator(config).Update();
                _created = true;
            }
            return repo;
        }

        [Fact]
        public void Subscriptions_AndSettings()
        {
            using (var repo = Repository())
            {
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-1", SubscriptionName = "One", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-2", IsDeleted = true, CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                repo.SaveChanges();

                Assert.Equal(1, repo.GetActiveSubscriptionsCount());
                Assert.Equal("One", repo.GetSubscriptionData("sub-1").SubscriptionName);

                // An encrypted setting is stored protected and read back in clear.
                repo.AddOrUpdateAppSetting("MailNotificationSettingsGroup", "SMTPPassword", "secret", true);
                Assert.NotEqual("secret", repo.AppSettings.Single(s => s.Key == "SMTPPassword").Value);
                Assert.Equal("secret", repo.GetAppSettingsInfo("MailNotificationSettingsGroup").Single(s => s.Key == "SMTPPassword").Value);
            }
        }
    }
}
