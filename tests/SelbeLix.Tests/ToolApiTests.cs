using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.WAP.Billing.Persistence.Sql;
using Xunit;

namespace SelbeLix.Tests
{
    // The billing tool's billing-API commands, run from the built exe with mono against the billing web API
    // (its own WebApiConfig, in-process behind a listener on 127.0.0.1) on this class's database.
    public class ToolApiTests : IClassFixture<ToolApiTests.Database>, IDisposable
    {
        private const string DbName = "selbelix_test_toolapi";

        public class Database
        {
            public Database() { Assert.True(BillingTestDatabase.Create(DbName, out var error), error); }
        }

        private readonly string directory = Path.Combine(Path.GetTempPath(), "toolapitests-" + Guid.NewGuid().ToString("N"));
        private readonly AzureStackRpTests.BillingApiOnLocalhost api = new AzureStackRpTests.BillingApiOnLocalhost(DbName);

        public ToolApiTests(Database database) { Directory.CreateDirectory(directory); }

        public void Dispose()
        {
            api.Dispose();
            Directory.Delete(directory, true);
        }

        private string RunExe(params string[] args)
        {
            var bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "programs",
                "SelbeLix.Billing.Tool", "bin", "Debug", "net48"));
            var all = args.Concat(new[] { "/ApiEndpoint:" + BillingRpConfiguration.BillingMainRpEndpointBaseUri, "/Username:admin", "/Password:secret" });
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(bin, "SelbeLix.Billing.Tool.exe") }.Concat(all).Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = directory, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            using (var process = Process.Start(start))
            {
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), output);
                return output;
            }
        }

        [Fact]
        public void GetSettingGroups_ListsTheApisSettingsGroups()
        {
            var output = RunExe("GetSettingGroups");

            Assert.True(output.Contains("\nDBSettings\n") && output.Contains("\nInvoicePdfSettings\n"), output);
        }

        [Fact]
        public void AddAppSetting_StoresTheSettingThroughTheApi()
        {
            var output = RunExe("AddAppSetting", "ToolKey", "tool-value", "ToolGroup");

            Assert.Contains("App setting updated successfully!", output);
            using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix"))
                Assert.Equal("tool-value", db.GetAppSetting("ToolGroup", "ToolKey").Value);
        }

        [Fact]
        public void ExportAdminBillingHistory_WritesTheMonthsCsv()
        {
            var output = RunExe("ExportAdminBillingHistory", "11", "2026", "USD");

            Assert.Contains("Export Completed.", output);
            var file = Directory.GetFiles(directory).Single();
            Assert.EndsWith(".csv", file);
        }
    }
}
