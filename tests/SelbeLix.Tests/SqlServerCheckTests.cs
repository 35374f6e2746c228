using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Common;
using Xunit;

namespace SelbeLix.Tests
{
    // The billing database check (RPSettingsService): SqlConnection and "select GetDate()", answered by the
    // SQL Server stand-in on 127.0.0.1:1433 (stubs/SqlServerTds, started by .ci/run) from the local PostgreSQL.
    public class SqlServerCheckTests
    {
        [Fact]
        public void IsValidDbSetting_TrueForAMigratedDatabase_FalseWithTheServersMessageForAMissingOne()
        {
            Assert.True(BillingTestDatabase.Create("selbelix_sqlcheck_tests", out var error), error);
            var setting = new DatabaseSetting("127.0.0.1", "selbelix_sqlcheck_tests", "selbelix", "selbelix");

            Assert.True(RPSettingsService.IsValidDbSetting(setting, out var message, false), message);

            setting.DatabaseName = "selbelix_sqlcheck_missing";
            Assert.False(RPSettingsService.IsValidDbSetting(setting, out message, false));
            Assert.Contains("database \"selbelix_sqlcheck_missing\" does not exist", message);
        }
    }
}
