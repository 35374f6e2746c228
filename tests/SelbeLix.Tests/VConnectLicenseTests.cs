using System;
using System.Data.Entity;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Common;
using Xunit;

namespace SelbeLix.Tests
{
    // vConnect licence validation and VM lifecycle tasks, own database selbelix_test_vconnect_license.
    public class VConnectLicenseTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_license", "selbelix", "selbelix");
        static bool _created;

        // Made as VConnectDataTests makes its database: an empty database taken to the current schema through DbConfigurer.
        static VConnectRepositoryFactory Factory()
        {
#pragma warning disable 618
            Database.DefaultConnectionFactory = new EntityFramework.PostgreSQL.PgConnectionFactory();
#pragma warning restore 618
            var factory = _created ? new VConnectRepositoryFactory(DbSetting) : VConnectTestDatabase.Create(DbSetting, throughDbConfigurer: true);
            _created = true;
            return factory;
        }

        [Fact]
        public void LicenseValidation_WithoutLicence_LeavesTheLicenceViolated()
        {
            var factory = Factory();
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // The usage upload, if due, goes to a closed port on this machine.
                repo.AddOrUpdateAppSetting(VConnectDataContext.MiscSettingsGroupName, VConnectDataContext.UsageTrackerUrlSetting, "http://127.0.0.1:9/api/Usage", false);
            }

            var task = new LicenseValidationScheduledTask(factory);
            task.Process();
            Assert.Equal(AgentHealthStatus.Healthy, task.GetHealth().HealthStatus);

            // No key, no activation: no feature is licensed, so the task checks no hosts and clears nothing;
            // the licence validation refuses and stamps the date the licence became invalid.
            Assert.False(VConnectLicenseManager.IsFeatureEnabled("Core"));
            using (var repo = factory.Create())
            {
                Assert.Null(repo.GetLicenseInvalidatedDateString());
                Assert.False(VConnectLicenseManager.ValidateLicense(repo, out var message));
                Assert.Equal("No valid product licence is activated.", message);
                Assert.NotNull(repo.GetLicenseInvalidatedDateString());
            }
        }
    }
}
