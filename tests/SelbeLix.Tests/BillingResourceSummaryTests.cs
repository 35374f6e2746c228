/*
 * Runs the billing tool's GetResourceSummary and DownloadResourceSummary commands as a separate
 * process and checks their output against daily records seeded into this class's own database. The
 * fixture creates that database once. The test seeds rows through the billing context and hosts
 * the billing API on localhost only while the tool runs. The tool runs in a scratch working
 * directory, so the exported CSV can be read back and then deleted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using Xunit;

namespace SelbeLix.Tests
{
    // The billing tool's resource summary commands, run from the built exe with mono against the billing web API
    // (its own WebApiConfig, in-process behind a listener on 127.0.0.1) on this class's database.
    public class BillingResourceSummaryTests : IClassFixture<BillingResourceSummaryTests.Database>
    {
        private const string DbName = "selbelix_test_resourcesummary";

        public class Database
        {
            public Database() { Assert.True(BillingTestDatabase.Create(DbName, out var error), error); }
        }

        public BillingResourceSummaryTests(Database database) { }

        /// <summary>
        /// Finds the tool's build output by walking up from the test binaries and quotes every
        /// argument. It appends the API endpoint and the login arguments that every command takes,
        /// and returns the tool's standard output.
        /// </summary>
        private static string RunTool(string directory, params string[] args)
        {
            var exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "programs",
                "SelbeLix.Billing.Tool", "bin", "Debug", "net48", "SelbeLix.Billing.Tool.exe"));
            var all = new[] { exe }.Concat(args).Concat(new[] { "/ApiEndpoint:" + BillingRpConfiguration.BillingMainRpEndpointBaseUri, "/Username:admin", "/Password:secret" });
            var start = new ProcessStartInfo("mono", string.Join(" ", all.Select(a => "\"" + a + "\""))) { WorkingDirectory = directory, UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                // The output is read to the end before waiting, so a tool that fills its output
                // pipe cannot stall while the test waits. A run that outlasts the two-minute wait
                // fails with that output as the message.
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), output);
                return output;
            }
        }

        [Fact]
        public void GetResourceSummary_TheMonthsUsagePerMeteredResource()
        {
            using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix"))
            {
                db.Add(new SubscriptionData { SubscriptionId = "sub-summary", PlanName = "Summary plan", AdminId = "rita@billing.test", CreatedTime = new DateTime(2026, 10, 1),
                    PricingProfileId = db.ListPricingProfileData().Single(p => p.ProfileName == "default").Id });
                // Two VMs' CPU hours on three days of November (one VM twice), and a day of October.
                foreach (var (vm, day, units) in new[] { ("vm-1", 2, 2.0), ("vm-2", 3, 3.0), ("vm-1", 4, 1.0), ("vm-1", -5, 9.0) })
                {
                    var start = new DateTime(2026, 11, 1).AddDays(day);
                    db.BillingDailyRecords.Add(new BillingDailyData("sub-summary", "vmprov", "vm", vm, "cpu", start, start.AddDays(1))
                        { MeteredResourcePricingDataId = 41, MeteredResourceDisplayName = "CPU hours", Properties = new Dictionary<string, string>(), Units = units, BillableUnits = units, Cost = (decimal)units / 2, BillableCost = (decimal)units / 2 });
                }
                db.SaveChanges();
            }
            var directory = Path.Combine(Path.GetTempPath(), "resourcesummarytests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            try
            {
                using (new AzureStackRpTests.BillingApiOnLocalhost(DbName))
                {
                    var summary = RunTool(directory, "GetResourceSummary", "sub-summary", "11", "2026", "rita@billing.test");
                    var csv = RunTool(directory, "DownloadResourceSummary", "sub-summary", "11", "2026", "rita@billing.test");

                    // Units 6 and Cost 3.0 are the sums over the three rows of the requested month
                    // only.
                    Assert.True(summary.Contains("[{\"MeteredResourceDisplayName\":\"CPU hours\",\"MeteredResourceId\":41,\"Count\":\"2\",\"Units\":\"6\",\"Cost\":3.0") && summary.Contains("\"BillableUnits\":6.0,"), summary);
                    Assert.Contains("Export Completed.", csv);
                    // The download writes a file named for the year and month into the working
                    // directory, which is why each run gets a directory of its own.
                    Assert.Contains("CPU hours,2,6,\"3\"", File.ReadAllText(Path.Combine(directory, "ResourceUsageReport_2026-11.csv")));
                }
            }
            finally { Directory.Delete(directory, true); }
        }
    }
}
