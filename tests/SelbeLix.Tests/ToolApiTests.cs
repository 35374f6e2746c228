/*
 * Drives the billing tool's API commands end to end. Each test seeds rows through BillingDbContext
 * or writes input files into a scratch directory, then starts the built tool under mono against a
 * billing web API hosted on loopback. It then checks the tool's console text, the files it leaves
 * behind and the database rows it changed. The class fixture creates the database once for the
 * whole class, so rows written by one test stay visible to the others. Every test instance gets
 * its own scratch directory, which is also the tool's working directory. RunExe and RunExeIn both
 * pass through RunTool, which adds the endpoint switch and credentials to every command line.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.WAP.Billing.Persistence.Sql;
using Xunit;

namespace SelbeLix.Tests
{
    // The billing tool's billing-API commands, run from the built exe with mono against the billing web API
    // (its own WebApiConfig, in-process behind a listener on 127.0.0.1) on this class's database.
    public class ToolApiTests : IClassFixture<ToolApiTests.Database>, IDisposable
    {
        /// <summary>
        /// Database name shared by the fixture, the hosted API and Db(), so every test in this
        /// class works against the same database.
        /// </summary>
        private const string DbName = "selbelix_test_toolapi";

        /// <summary>
        /// Built once by xUnit for the class. The assertion fails the class at setup if the
        /// database cannot be created, and shows the returned error as the message.
        /// </summary>
        public class Database
        {
            public Database() { Assert.True(BillingTestDatabase.Create(DbName, out var error), error); }
        }

        /// <summary>
        /// Unique per test instance because xUnit constructs the class afresh for each test.
        /// Assertions such as a single file in the directory therefore see only what that test
        /// produced.
        /// </summary>
        private readonly string directory = Path.Combine(Path.GetTempPath(), "toolapitests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The billing API for this database is started as a field initializer, so it is listening
        /// before any test runs the tool; Dispose stops it.
        /// </summary>
        private readonly AzureStackRpTests.BillingApiOnLocalhost api = new AzureStackRpTests.BillingApiOnLocalhost(DbName);

        /// <summary>
        /// Takes the fixture only so that xUnit builds the database before the first test. The
        /// scratch directory must exist before the tool is started in it.
        /// </summary>
        public ToolApiTests(Database database) { Directory.CreateDirectory(directory); }

        public void Dispose()
        {
            // The API is stopped first, so no request is still being served while the scratch area
            // is removed.
            api.Dispose();
            // Without MONO_IOMAP the jobs' "\\" paths name files beside the scratch directory.
            foreach (var file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(directory) + "\\*"))
                File.Delete(file);
            // The recursive delete also removes any workbooks and exports the test left inside the
            // directory.
            Directory.Delete(directory, true);
        }

        /// <summary>
        /// A new context for each use, and callers dispose it, so each query reads what the tool
        /// committed rather than entities cached by an earlier query.
        /// </summary>
        private static BillingDbContext Db() => new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix");

        /// <summary>
        /// Writes a one-sheet workbook with headers in row 1 and a single data row in row 2,
        /// pairing headers[i] with values[i]. values must be at least as long as headers.
        /// </summary>
        private void Workbook(string name, string sheetName, string[] headers, object[] values)
        {
            using (var book = new ClosedXML.Excel.XLWorkbook())
            {
                var sheet = book.AddWorksheet(sheetName);
                for (int i = 0; i < headers.Length; i++)
                {
                    sheet.Cell(1, i + 1).Value = headers[i];
                    sheet.Cell(2, i + 1).Value = values[i];
                }
                book.SaveAs(Path.Combine(directory, name));
            }
        }

        /// <summary>
        /// No console input is given, so any prompt the command makes reads end of input.
        /// </summary>
        private string RunExe(params string[] args) => RunExeIn("", args);

        /// <summary>
        /// Points the tool at the hosted billing API rather than at another endpoint.
        /// </summary>
        private string RunExeIn(string input, params string[] args) => RunTool("/ApiEndpoint:" + BillingRpConfiguration.BillingMainRpEndpointBaseUri, input, args);

        /// <summary>
        /// Finds the tool's build output by walking five levels up from the test binaries. It
        /// quotes every argument and returns all standard output once the process exits.
        /// </summary>
        private string RunTool(string endpointSwitch, string input, params string[] args)
        {
            var bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "programs",
                "SelbeLix.Billing.Tool", "bin", "Debug", "net48"));
            // The endpoint and credential switches follow the command's own arguments, so
            // positional arguments keep their places and the switches are parsed by name.
            var all = args.Concat(new[] { endpointSwitch, "/Username:admin", "/Password:secret" });
            var start = new ProcessStartInfo("mono", string.Join(" ", new[] { Path.Combine(bin, "SelbeLix.Billing.Tool.exe") }.Concat(all).Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = directory, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
            };
            // Standard input is closed after writing, so a prompt beyond the given lines sees end
            // of input instead of waiting. Output is read to the end before waiting, so a full
            // pipe cannot stall the child process.
            using (var process = Process.Start(start))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                var output = process.StandardOutput.ReadToEnd();
                // Two minutes. On timeout the test fails and shows whatever the tool printed.
                Assert.True(process.WaitForExit(120000), output);
                return output;
            }
        }


        [Fact]
        public void BillingHistoryAndDetailedCost_ReportTheMonth()
        {
            using (var db = Db())
            {
                // A one-subscription summary stored as the month's billing history, for both the
                // history command and the cost command to find.
                var subscription = new BillingSubscriptionUsageSummary { SubscriptionId = "sub-report", SubscriptionName = "Report", AccountAdminEmailId = "ada@example.test", ISOCurrencySymbol = "USD", TotalCost = 42 };
                db.BillingHistory.Add(new BillingHistoryData
                {
                    StartTime = new DateTime(2026, 10, 1), EndTime = new DateTime(2026, 10, 31),
                    BillingHistory = new BillingUsageSummaryListOut { Subscriptions = new List<BillingSubscriptionUsageSummary> { subscription } }
                });
                db.SaveChanges();
            }

            // The history run takes month, year and a flag; the cost run takes month, year and a
            // currency symbol.
            var history = RunExe("GetBillingHistory", "10", "2026", "false");
            var cost = RunExe("GetDetailedUsageCost", "10", "2026", "USD");

            Assert.Contains("\"SubscriptionId\":\"sub-report\"", history);
            Assert.Contains("Export Completed.", cost);
            // Only the cost export writes a file, so the scratch directory holds exactly one csv.
            Assert.EndsWith(".csv", Directory.GetFiles(directory).Single());
        }

        [Fact]
        public void Subscriptions_ListedWithOverviewAndFeatures()
        {
            // The API's own AddSubscription is refused by the licence check (no licence here): the subscription is stored directly.
            var now = DateTime.UtcNow;
            using (var db = Db())
            {
                // Inserted as a row rather than through the API. It takes the lowest-id pricing
                // profile already in the database and sets every time column to the same instant.
                db.Subscriptions.Add(new SubscriptionData
                {
                    SubscriptionId = "sub-tool", SubscriptionName = "Tool plan", AdminId = "ada@example.test", State = 1, PricingProfileId = db.PricingProfiles.OrderBy(p => p.Id).First().Id,
                    CreatedTime = now, UpdatedTime = now, QuotaUpdatedTime = now, DeletedTime = now, OneTimeFeeExpiryDate = now
                });
                db.SaveChanges();
            }

            // The overview and feature commands take the subscription id and the admin id
            // together.
            var list = RunExe("GetSubscriptions");
            var overview = RunExe("ListOverview", "sub-tool", "ada@example.test");
            var features = RunExe("GetEnabledFeatures", "sub-tool", "ada@example.test");

            Assert.Contains("Subscription Id: 'sub-tool'", list);
            Assert.Contains("Admin Id: 'ada@example.test'", list);
            Assert.Contains("Total Subscriptions:", overview);
            Assert.DoesNotContain("ERROR", overview);
            Assert.Contains("Feature: PricingCatalog", features);
        }

        [Fact]
        public void UpdateDatabase_ReportsTheDatabaseUpdated()
        {
            // Needs no seeding; the hosted API reports on the class database itself.
            var output = RunExe("UpdateDatabase");

            Assert.Contains("Database fully updated status: True", output);
        }

        [Fact]
        public void ImportPricingProfile_RefusedByTheLicenceCheck()
        {
            // The command upper-cases the typed name: on Linux the file must be named that way.
            File.WriteAllText(Path.Combine(directory, "PROFILE.json"),
                "{\"ProfileName\":\"ignored\",\"Resources\":[{\"ProviderName\":\"Custom\",\"ServiceType\":\"Backup\",\"MeteredResourceName\":\"GB\",\"MonthlyUnitPrice\":2.5}]}");

            // The first console line is the typed file name, which the command upper-cases to find
            // PROFILE.json. The second line is the name the new profile would take.
            var output = RunExeIn("profile\nImported Tool Profile\n", "ImportPricingProfile");

            // Without a licence the API refuses a new pricing profile (MaxPricingProfiles), and nothing is stored.
            Assert.Contains("Importing Pricing Profile failed", output);
            // The licence message is matched word for word. The database is then queried to prove
            // that no profile with the typed name was stored.
            Assert.Contains("No valid license for Core: MaxPricingProfiles is not allowed.", output);
            using (var db = Db())
                Assert.DoesNotContain(db.PricingProfiles.ToList(), p => p.ProfileName == "Imported Tool Profile");
        }

        [Fact]
        public void AzureStackMetersAndSkus_UpdatedFromWorkbooksThenGivenAProperty()
        {
            // Each workbook holds a single row. The sku workbook adds a price, a unit and an
            // enable flag to the meter columns.
            Workbook("meters.xlsx", "Sheet1", new[] { "Resource provider", "Meter ID", "Meter name", "Unit" },
                new object[] { "Microsoft.Compute", "meter-tool-1", "Base VM Size Hours", "Hours" });
            Workbook("skus.xlsx", "Sheet1", new[] { "Size", "Meter ID", "Display Name", "Monthly Unit Price", "Unit", "Enable Meter" },
                new object[] { "A1", "sku-tool-1", "A1 VM", 7.5, "Hours", "true" });

            // Each run is answered with the workbook name and then 1, the pricing profile id that
            // the later queries filter on.
            var meters = RunExeIn("meters.xlsx\n1\n", "UpdateAzureStackMeters");
            var skus = RunExeIn("skus.xlsx\n1\n", "UpdateAzureStackVmSkus");
            // The property name and value are arguments, and the console line picks profile 1
            // again.
            var property = RunExeIn("1\n", "AddNewPropertyForAllAzureStackMeters", "Tier", "gold");

            Assert.Contains("Meters Updated", meters);
            Assert.Contains("Meters Updated", skus);
            Assert.Contains("Property Updated", property);
            using (var db = Db())
            {
                // The workbook's Meter ID becomes MeteredResourceName and its Meter name becomes
                // the display name.
                Assert.Equal("Base VM Size Hours", db.MeteredResourcePricing.Single(m => m.PricingProfileId == 1 && m.MeteredResourceName == "meter-tool-1").MeteredResourceDisplayName);
                var sku = db.MeteredResourcePricing.Single(m => m.PricingProfileId == 1 && m.MeteredResourceName == "sku-tool-1");
                Assert.Equal("A1 VM", sku.MeteredResourceDisplayName);
                // The sku row's Monthly Unit Price of 7.5 is stored as 7.5m, and its Enable Meter
                // value "true" sets the collection flag.
                Assert.Equal(7.5m, sku.MonthlyUnitPrice);
                Assert.True(sku.IsCollectionEnabled);
            }
        }

        [Fact]
        public void UpdateCSPLicenseCost_AddsTheOffersListPrice()
        {
            Workbook("pricelist.xlsx", "Offers", new[] { "Offer Display Name", "Offer ID", "List Price", "ERP Price" },
                new object[] { "Office 365 E3", "offer-tool-1", 20, 18 });

            // The console lines answer the command's prompts in order: the workbook entry, then 1,
            // then 1.
            var output = RunExeIn("Offers.xlsx\n1\n1\n", "UpdateCSPLicenseCostInPrincingProfileAsync");

            Assert.Contains("Meters Updated", output);
            using (var db = Db())
            {
                // The stored name is the Offer ID upper-cased, so offer-tool-1 becomes
                // OFFER-TOOL-1. The price stored is the List Price of 20, not the ERP Price of 18.
                var offer = db.MeteredResourcePricing.Single(m => m.PricingProfileId == 1 && m.MeteredResourceName == "OFFER-TOOL-1");
                Assert.Equal("CSPLicense", offer.ServiceType);
                Assert.Equal(20m, offer.MonthlyUnitPrice);
            }
        }

        [Fact]
        public void UpdateCSPLicenseCost_SkipsAProfileIdNotListedAndUpdatesTheNext()
        {
            Workbook("pricelist.xlsx", "Extras", new[] { "Offer Display Name", "Offer ID", "List Price", "ERP Price" },
                new object[] { "Visio Plan 2", "offer-tool-2", 15, 12 });

            // The profile line lists 999 and then 1. The run still reports success, and profile 1
            // receives the List Price of 15.
            var output = RunExeIn("Extras.xlsx\n1\n999 1\n", "UpdateCSPLicenseCostInPrincingProfileAsync");

            Assert.Contains("Meters Updated", output);
            using (var db = Db())
                Assert.Equal(15m, db.MeteredResourcePricing.Single(m => m.PricingProfileId == 1 && m.MeteredResourceName == "OFFER-TOOL-2").MonthlyUnitPrice);
        }

        [Fact]
        public void CustomUsage_CollectedAndUploadedThenListed()
        {
            // The header names every column. The JSON cells are quoted CSV with doubled quotes, so
            // the properties cell parses as Site north and the resources cell as GB 2.
            File.WriteAllText(Path.Combine(directory, "usage.csv"), "SubscriptionId,ExternalRecordId,ProviderName,ServiceType,ResourceId,PropertiesJson,ResourcesJson,StartTime,EndTime,CreatedTime,ProcessedTime,IsProcessed,RowVersion,Id,UsageSource,EventId\n"
                + "sub-csv,ext-1,ToolCustom,Backup,res-csv,\"{\"\"Site\"\":\"\"north\"\"}\",\"{\"\"GB\"\":\"\"2\"\"}\",2026-11-01,2026-11-02,,,,,,,0\n");

            // Arguments are subscription, provider, service type, start, end, resource, then one
            // resource name and quantity, here GB and 3.
            RunExe("CollectSimpleUsage", "sub-simple", "ToolCustom", "Backup", "2026-11-01", "2026-11-02", "res-simple", "GB", "3");
            var upload = RunExe("UploadUsageFromCsvFile", "usage.csv");
            // The listing filters on the provider and service type both records share, and its
            // window encloses both records' times.
            var list = RunExe("GetCustomUsageRecords", "ToolCustom", "Backup", "2026-10-01", "2026-12-01");

            // The upload echoes each parsed row as fields separated by a comma and a space.
            Assert.Contains("sub-csv, ext-1, ToolCustom, Backup, res-csv", upload);
            Assert.Contains("Subscription Id: 'sub-simple'", list);
            Assert.Contains("ResourceId: 'res-csv'", list);
            // Properties and resources are listed one per line, tab-indented as name = value. Site
            // comes from the CSV row, and GB = 3 from the simple record.
            Assert.Contains("\t Site = north", list);
            Assert.Contains("\t GB = 3", list);
        }

        [Fact]
        public void VerifyBuild_CallsTheAdminAndTenantApis()
        {
            // Month, year, subscription and user are given as switches, read by name.
            var output = RunExe("VerifyBuild", "/Month:11", "/Year:2026", "/SubscriptionId:sub-verify", "/UserId:ada@example.test");

            // Each API call is reported on its own line (Partial: answered without data, Failed: the error); the run goes through both sets.
            Assert.True(output.Contains("#################### Billing Admin APIs") && output.Contains("GetBillingCycles - "), output);
            Assert.True(output.Contains("#################### Billing Tenant APIs") && output.Contains("ListRulesForTenant - "), output);
        }

        [Fact]
        public void GetVConnectRawUsage_ListsAndExportsTheApisUsageRecords()
        {
            // The vConnect API's usage answer, served on 127.0.0.1 (the vConnect API itself doesn't start yet).
            var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Binding port 0 lets the system pick a free port. The listener is stopped at once so
            // that the HttpListener below can take that port.
            port.Start();
            var url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)port.LocalEndpoint).Port + "/";
            port.Stop();
            using (var listener = new System.Net.HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                string request = null;
                // Serves one request in the background. It records the request's path, query and
                // Authorization header, then answers with a single usage record.
                var serving = System.Threading.Tasks.Task.Run(() =>
                {
                    var context = listener.GetContext();
                    request = context.Request.Url.PathAndQuery + " " + context.Request.Headers["Authorization"];
                    var bytes = System.Text.Encoding.UTF8.GetBytes("[{\"SubscriptionId\":\"sub-vc\",\"ResourceId\":\"vm-1\",\"StartTime\":\"2026-11-01T00:00:00\",\"EndTime\":\"2026-11-01T01:00:00\",\"Resources\":{\"CPU\":\"2\"}}]");
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                });

                // Uses the vConnect endpoint switch instead of the billing API one. The arguments
                // 5 and 20 must reappear in the query as lastID=5 and batchSize=20.
                var output = RunTool("/VConnectApiEndpoint:" + url, "", "GetVConnectRawUsage", "5", "20", "true");

                // Waits up to ten seconds for the single request to be served before request is
                // read.
                Assert.True(serving.Wait(10000), output);
                // Only the scheme of the Authorization header is checked, not its encoded value.
                Assert.StartsWith("/usage?batchSize=20&lastID=5 Basic ", request);
                Assert.Contains("Usage records count: 1", output);
                Assert.Contains("Subscription Id: 'sub-vc'", output);
                Assert.Contains("\t CPU = 2", output);
                // The export is read through the same backslash path the tool writes to, which on
                // Linux names a file beside the scratch directory; Dispose removes it.
                Assert.Contains("\"SubscriptionId\":\"sub-vc\"", File.ReadAllText(directory + "\\VConnect_Usage_Records.json"));
            }
        }

        [Fact]
        public void GetSettingGroups_ListsTheApisSettingsGroups()
        {
            var output = RunExe("GetSettingGroups");

            // The surrounding newlines make each group name match a whole output line rather than
            // part of a longer name.
            Assert.True(output.Contains("\nDBSettings\n") && output.Contains("\nInvoicePdfSettings\n"), output);
        }

        [Fact]
        public void AddAppSetting_StoresTheSettingThroughTheApi()
        {
            // Arguments are key, value and group, while GetAppSetting takes the group first.
            var output = RunExe("AddAppSetting", "ToolKey", "tool-value", "ToolGroup");

            Assert.Contains("App setting updated successfully!", output);
            using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix"))
                Assert.Equal("tool-value", db.GetAppSetting("ToolGroup", "ToolKey").Value);
        }

        [Fact]
        public void ExportAdminBillingHistory_WritesTheMonthsCsv()
        {
            // Month, year and currency. This test seeds nothing, and it checks only that exactly
            // one csv is written into its own directory.
            var output = RunExe("ExportAdminBillingHistory", "11", "2026", "USD");

            Assert.Contains("Export Completed.", output);
            var file = Directory.GetFiles(directory).Single();
            Assert.EndsWith(".csv", file);
        }
    }
}
