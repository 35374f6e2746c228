/*
 * Runs the billing tool's local jobs and checks what they print, the files they write and the
 * database rows they leave. Most tests start the built tool under mono through RunExe, in the
 * scratch directory, with their prompts answered from a string. When a database name is given, the
 * tool runs from a copy whose config points at a database that HostsDatabase created and filled.
 * Tests whose data lives in this process's catalogs call Run instead, which runs a ToolUtil
 * in-process with Console redirected. The constructor changes the process's current directory, Run
 * relies on that, and Dispose restores it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using SelbeLix.Billing.Tool;
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using Xunit;

namespace SelbeLix.Tests
{
	/// <summary>
	/// The billing tool's jobs that run here (database, local files, Commvault usage from the web console
	/// stand-in on 127.0.0.1, AWS usage through the Athena stand-in, CSP usage through the Partner Center
	/// stand-in, Azure usage from the ARM usage stand-in on 127.0.0.1, Azure Stack's token from the ADAL
	/// stand-in and its usage from the same ARM stand-in, signed in with a certificate the test puts in the
	/// machine's store), run from the built exe with mono (the Athena and Partner Center stand-ins' data live
	/// in this process: through ToolUtil.Main) in a scratch directory with their console input given.
	/// </summary>
	public class ToolTests : IDisposable
	{
		/// <summary>
		/// Saved before the constructor changes it, so Dispose can put it back.
		/// </summary>
		private readonly string oldDirectory = Directory.GetCurrentDirectory();
		/// <summary>
		/// Unique per test instance, so files a job writes never mix with another test's output.
		/// </summary>
		private readonly string directory = Path.Combine(Path.GetTempPath(), "tooltests-" + Guid.NewGuid().ToString("N"));

		public ToolTests()
		{
			Directory.CreateDirectory(directory);
			// In-process runs write relative files such as RawUsageRecords.csv here, just as the
			// exe runs do through WorkingDirectory.
			Directory.SetCurrentDirectory(directory);
		}

		public void Dispose()
		{
			// Restored before the delete, so the process is not left inside a removed directory.
			Directory.SetCurrentDirectory(oldDirectory);
			// Without MONO_IOMAP the jobs' "\\" paths name files beside the scratch directory.
			foreach (var file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(directory) + "\\*"))
				File.Delete(file);
			Directory.Delete(directory, true);
		}

		/// <summary>
		/// Base name. Tests that need their own database add a suffix, and the migration test drops
		/// and recreates this one.
		/// </summary>
		private const string DbName = "selbelix_test_tool";

		// Environment of the exe runs (the WAP stand-in's store file).
		private readonly System.Collections.Generic.Dictionary<string, string> environment = new System.Collections.Generic.Dictionary<string, string>();

		// A database for the commands that read the tool's DefaultConnection, with the given settings and subscriptions.
		private static void HostsDatabase(string dbName, string[][] settings, params string[][] subscriptions)
		{
			// Creates the database first. Settings are then upserted by group and key, and each
			// subscription gets its id, name and admin, with every time column set to the same
			// instant.
			Assert.True(BillingTestDatabase.Create(dbName, out var error), error);
			using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + dbName + ";User ID=selbelix;Password=selbelix"))
			{
				foreach (var s in settings)
				{
					string group = s[0], key = s[1];
					// Looks up an existing setting by group and key, so a row made when the
					// database was created is overwritten rather than duplicated.
					var setting = db.AppSettings.FirstOrDefault(a => a.Group == group && a.Key == key);
					if (setting == null) db.AppSettings.Add(setting = new AppSettingData { Group = s[0], Key = s[1] });
					setting.Value = s[2];
				}
				var now = DateTime.UtcNow;
				foreach (var s in subscriptions)
					db.Subscriptions.Add(new SubscriptionData { SubscriptionId = s[0], SubscriptionName = s[1], AdminId = s[2], CreatedTime = now, UpdatedTime = now, QuotaUpdatedTime = now, DeletedTime = now, OneTimeFeeExpiryDate = now });
				db.SaveChanges();
			}
		}

		// Runs the built exe in the scratch directory. With a database name, a copy of the exe
		// runs beside a copy of its config whose DefaultConnection names that database.
		private string RunExe(string dbName, string input, params string[] args)
		{
			// The tool's build output. It also becomes the assembly search path given through
			// MONO_PATH.
			var bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "programs",
				"SelbeLix.Billing.Tool", "bin", "Debug", "net48"));
			var exe = Path.Combine(bin, "SelbeLix.Billing.Tool.exe");
			// Only a copied exe can carry its own config, so the copy goes into a bin folder
			// inside the scratch directory.
			if (dbName != null)
			{
				var copy = Directory.CreateDirectory(Path.Combine(directory, "bin")).FullName;
				File.Copy(exe, Path.Combine(copy, "SelbeLix.Billing.Tool.exe"), true);
				// Rewrites the catalog in the connection string. If the original config lacks this
				// exact text, the copy keeps the default database.
				File.WriteAllText(Path.Combine(copy, "SelbeLix.Billing.Tool.exe.config"),
					File.ReadAllText(exe + ".config").Replace("Initial Catalog=SelbeLixBilling", "Initial Catalog=" + dbName));
				exe = Path.Combine(copy, "SelbeLix.Billing.Tool.exe");
			}
			var start = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
			{
				WorkingDirectory = directory, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true
			};
			// The copied exe sits alone, so mono resolves its dependencies from the original build
			// output.
			start.EnvironmentVariables["MONO_PATH"] = bin;
			// Variables set by a test, such as the WAP store path, are passed on to the child
			// process.
			foreach (var variable in environment)
				start.EnvironmentVariables[variable.Key] = variable.Value;
			using (var process = Process.Start(start))
			{
				// The input is written once and standard input is closed, so prompts beyond it
				// read end of input.
				process.StandardInput.Write(input);
				process.StandardInput.Close();
				var output = process.StandardOutput.ReadToEnd();
				// Five minutes, for jobs that call several loopback services in one run.
				Assert.True(process.WaitForExit(300000), output);
				return output;
			}
		}

		/// <summary>
		/// Runs one command in this process, so the tool sees data registered in process-wide
		/// catalogs. Console output and input are swapped for a buffer and the given string.
		/// </summary>
		private static string Run(ICommandLine tool, string input, params string[] args)
		{
			var output = new StringWriter();
			var consoleOut = Console.Out;
			var consoleIn = Console.In;
			Console.SetOut(output);
			Console.SetIn(new StringReader(input));
			try
			{
				// A fresh ToolUtil holding only the given command set, so Main dispatches args[0]
				// among that set's commands.
				var tools = new ToolUtil();
				tools.AddTool(tool);
				tools.Main(args);
			}
			finally
			{
				// Restored even if Main throws, so later tests write to the real console.
				Console.SetOut(consoleOut);
				Console.SetIn(consoleIn);
			}

			return output.ToString();
		}

		[Fact]
		public void GetCoAdminsForSubscription_ReadsTheSubscriptionFromTheWapStandIn()
		{
			// The WAP admin API stand-in answers from its store file; the tool finds WAP through the Core settings.
			var store = Path.Combine(directory, "wap-store.json");
			// One subscription with a single co-admin. The exe finds this file through
			// WAP_STANDIN_STORE.
			File.WriteAllText(store, "{\"Subscriptions\":{\"sub-wap\":{\"SubscriptionID\":\"sub-wap\",\"SubscriptionName\":\"WAP plan\",\"AccountAdminLiveEmailId\":\"ada@example.test\",\"CoAdminNames\":[\"bob@example.test\"]}}}");
			environment["WAP_STANDIN_STORE"] = store;
			// The Core settings give the WAP admin endpoint and credentials, which the tool reads
			// from its DefaultConnection database.
			HostsDatabase(DbName + "_wap", new[]
			{
				new[] { "Core", "WAPAdminEndpointUrl", "https://127.0.0.1:30004/" }, new[] { "Core", "WAPAdminUserName", "wapadmin" },
				new[] { "Core", "WAPAdminUserPassword", "secret" }, new[] { "Core", "WindowsAuthSiteEndPoint", "https://127.0.0.1:30072/" }
			});

			var found = RunExe(DbName + "_wap", "", "GetCoAdminsForSubscription", "sub-wap");
			// A second run with an id absent from the store must report it as not found.
			var missing = RunExe(DbName + "_wap", "", "GetCoAdminsForSubscription", "sub-none");

			Assert.Contains("Co-Admin(s): [\"bob@example.test\"]", found);
			Assert.DoesNotContain("ERROR", found);
			Assert.Contains("Subscription 'sub-none' not found.", missing);
		}

		[Fact]
		public void MigrateUsersFromWAPToWHMCS_AddsTheTenantsWhmcsLacks()
		{
			var port = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			port.Start();
			// The same free-port step as in the API tests, with the WHMCS API path appended.
			var url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)port.LocalEndpoint).Port + "/includes/api.php/";
			port.Stop();
			// Two subscriptions: sub-old's admin already exists as a WHMCS client, and sub-new's
			// admin does not.
			HostsDatabase(DbName + "_whmcs", new[] { new[] { "WHMCS", "Url", url }, new[] { "WHMCS", "UserName", "whmcs-admin" }, new[] { "WHMCS", "Password", "secret" } },
				new[] { "sub-old", "Old plan", "old@example.test" }, new[] { "sub-new", "New plan", "new@example.test" });
			var actions = new System.Collections.Generic.List<string>();
			using (var listener = new System.Net.HttpListener())
			{
				// WHMCS's API answers, served on 127.0.0.1: one existing client, then the added one's id.
				listener.Prefixes.Add(url);
				listener.Start();
				var serving = System.Threading.Tasks.Task.Run(() =>
				{
					// Serves exactly two requests: the client list first, then one add.
					for (int i = 0; i < 2; i++)
					{
						var context = listener.GetContext();
						// The posted form gives the action and, for an add, the email. The list
						// action carries no email, hence the trailing space in "getclients ".
						var form = System.Web.HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd());
						actions.Add(form["action"] + " " + form["email"]);
						var body = form["action"] == "getclients"
							? "{\"result\":\"success\",\"totalresults\":1,\"startnumber\":0,\"numreturned\":1,\"clients\":{\"client\":[{\"id\":\"3\",\"email\":\"old@example.test\"}]}}"
							: "{\"result\":\"success\",\"clientid\":\"7\"}";
						var bytes = System.Text.Encoding.UTF8.GetBytes(body);
						context.Response.OutputStream.Write(bytes, 0, bytes.Length);
						context.Response.Close();
					}
				});

				// A single empty line answers the command's prompt.
				var output = RunExe(DbName + "_whmcs", "\n", "MigrateUsersFromWAPToWHMCS");

				Assert.True(serving.Wait(10000), output);
				// Only sub-new's admin is added, because sub-old's admin already appears in the
				// client list.
				Assert.Equal(new[] { "getclients ", "addclient new@example.test" }, actions);
				Assert.Contains("Total number of Billable users: 2", output);
				Assert.Contains("User 'new@example.test' migrated to WHMCS.", output);
				Assert.Contains("Number of users migrated: 1", output);
			}
		}

		[Fact]
		public void GetTierDiscountJsonDataInFile_WritesTiersFromBaseline()
		{
			// Prompted input: baseline 1000, two tiers, then 30, 12, -30 and -12.
			var output = RunExe(null, "1000\n2\n30\n12\n-30\n-12\n", "GetTierDiscountJsonDataInFile");

			// Written through a backslash path, which on Linux is a file in the temp folder beside
			// the scratch directory.
			var fileName = Directory.GetCurrentDirectory() + @"\TierDiscountData.txt";
			Assert.Contains("Tier Discount Json Data Writen In File - " + fileName, output);
			var td = JsonConvert.DeserializeObject<TierDiscount>(File.ReadAllText(fileName));
			Assert.Equal(1000m, td.BaseLine);
			// The tier starts are 1000 minus and plus 30 percent, that is 700 and 1300, and they
			// pair with discounts of -12 and 12.
			Assert.Equal(new[] { 700m, 1300m }, td.TierDiscountRate.ConvertAll(t => t.Start));
			Assert.Equal(new[] { -12m, 12m }, td.TierDiscountRate.ConvertAll(t => t.DiscountPercent));
		}

		[Fact]
		public void ResetUsageCostForMAS_WithoutStartTime_PrintsWhatIsMissingAndUsage()
		{
			// With prompts skipped and no start time, the command must stop before executing and
			// print what is missing along with its usage.
			var output = RunExe(null, "", "ResetUsageCostForMAS", "/IsSkipPrompts:true");

			Assert.Contains("startTime requires input", output);
			Assert.Contains("Usage: ResetUsageCostForMAS", output);
			Assert.DoesNotContain("Executing On", output);
		}

		[Fact]
		public void CreateAzureStackPricingJson_WritesProfileFromWorkbook()
		{
			// The column headers the pricing command reads, with one meter row below them.
			using (var book = new ClosedXML.Excel.XLWorkbook())
			{
				var sheet = book.AddWorksheet("Sheet1");
				var headers = new[] { "ProviderName", "ServiceType", "MeteredID", "MeteredResourceDisplayName", "EnableMeter", "MonthlyUnitPrice", "UnitDisplayName", "FilterPropertiesJson" };
				var values = new object[] { "Microsoft.AzureStack", "Microsoft.Compute", "meter-1", "Base VM Size Hours", "true", 12.5, "Hours", "{\"Size\":\"A1\"}" };
				for (int i = 0; i < headers.Length; i++)
				{
					sheet.Cell(1, i + 1).Value = headers[i];
					sheet.Cell(2, i + 1).Value = values[i];
				}
				book.SaveAs(Path.Combine(directory, "pricing.xlsx"));
			}

			// The typed name has no extension, and the output names pricing.xlsx, so .xlsx is
			// added.
			var output = RunExe(null, "pricing\n", "CreateAzureStackPricingJson");

			Assert.Contains("pricing.xlsx", output);
			Assert.Contains("Meters Updated", output);
			// Read from the backslash path the command writes to.
			var profile = JsonConvert.DeserializeObject<PricingProfileJson>(File.ReadAllText(Directory.GetCurrentDirectory() + "\\New Azure Stack Profile.json"));
			Assert.Equal("New Azure Stack Profile", profile.ProfileName);
			var resource = Assert.Single(profile.Resources);
			Assert.Equal("meter-1", resource.MeteredResourceName);
			Assert.Equal(12.5m, resource.MonthlyUnitPrice);
			Assert.True(resource.IsCollectionEnabled);
			// FilterPropertiesJson from the sheet is parsed into a dictionary, and EnableMeter
			// "true" becomes IsCollectionEnabled.
			Assert.Equal("A1", resource.FilterProperties["Size"]);
		}

		[Fact]
		public void NoCommand_ListsCommandsByGroup()
		{
			// With no command, the tool prints each group heading followed by its commands' usage
			// lines.
			var output = RunExe(null, "");

			Assert.Contains("MigrateDatabaseToLatest:", output);
			Assert.Contains("  ExportMonthUsageFromDb <year> <month> <currencySymbol> [<fileName>]", output);
			Assert.Contains("Commvault Usage Data:", output);
			Assert.Contains("  GetAwsUsageData", output);
		}

		[Fact]
		public void MigrateDatabaseToLatest_MigratesAndSeedsFreshDatabase()
		{
			// Drops the database so the migration starts from nothing. The connection goes to the
			// postgres database because a database cannot be dropped while you are connected to
			// it.
			using (var conn = new Npgsql.NpgsqlConnection("Host=127.0.0.1;Database=postgres;Username=selbelix;Password=selbelix"))
			using (var cmd = new Npgsql.NpgsqlCommand("DROP DATABASE IF EXISTS " + DbName, conn))
			{
				conn.Open();
				// Pooled connections left by earlier tests would keep the database in use, and
				// PostgreSQL refuses to drop a database that still has connections.
				Npgsql.NpgsqlConnection.ClearAllPools();
				cmd.ExecuteNonQuery();
			}

			// Runs the copied exe whose config names DbName. The catalog shown in the output
			// proves the rewrite took effect.
			var output = RunExe(DbName, "", "MigrateDatabaseToLatest", "/IsSkipPrompts:true");

			Assert.Contains("Initial Catalog=" + DbName, output);
			Assert.Contains("DB Migration succeeded!", output);
			// Pricing profiles present after the run show that the migration also seeded the
			// database.
			using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + DbName + ";User ID=selbelix;Password=selbelix"))
				Assert.NotEmpty(db.PricingProfiles.ToList());
		}

		[Fact]
		public void ExportMonthUsageFromDb_WritesBillingHistoryOfMonth()
		{
			// Its own database, so the month's history is the only data the export can find.
			Assert.True(BillingTestDatabase.Create(DbName + "_export", out var error), error);
			using (var db = new BillingDbContext("Data Source=127.0.0.1;Initial Catalog=" + DbName + "_export;User ID=selbelix;Password=selbelix"))
			{
				var subscription = new BillingSubscriptionUsageSummary { SubscriptionId = "sub-export", SubscriptionName = "Export", AccountAdminEmailId = "ada@example.test", ISOCurrencySymbol = "USD", TotalCost = 42 };
				db.BillingHistory.Add(new BillingHistoryData
				{
					StartTime = new DateTime(2026, 11, 1), EndTime = new DateTime(2026, 11, 30),
					BillingHistory = new BillingUsageSummaryListOut { Subscriptions = new System.Collections.Generic.List<BillingSubscriptionUsageSummary> { subscription } }
				});
				db.SaveChanges();
			}

			// Arguments are year, month, currency and a file name, to which .csv is added.
			var output = RunExe(DbName + "_export", "", "ExportMonthUsageFromDb", "2026", "11", "USD", "november");

			Assert.Contains("to file: 'november.csv'", output);
			var lines = File.ReadAllLines(Path.Combine(directory, "november.csv"));
			Assert.StartsWith("User,Subscription ID,", lines[0]);
			// Exactly one row names the seeded subscription, and it carries the account admin id.
			var row = Assert.Single(lines, l => l.Contains("sub-export"));
			Assert.Contains("ada@example.test", row);
		}

		[Fact]
		public void GetCommvaultUsageData_WritesCsvOfBackupJobs()
		{
			// The Commvault web console stand-in on 127.0.0.1 holds one finished backup job of a VM's subclient.
			const string url = "http://127.0.0.1:18753/webconsole/api";
			// Serves the console API at a fixed loopback port until it is disposed.
			using (var console = new CommvaultApi.CommvaultStandIn(url))
			{
				console.AddClient("vcenter-1", "VMWAREPSEUDOCLIENT");
				// One job of size 2048, lasting one hour, for a VM under the client added above.
				console.AddJob("vcenter-1", "vm-1", 2048, new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 1, 1, 0, 0, DateTimeKind.Utc));

				// Arguments are the console URL, user, password and 10.
				var output = RunExe(null, "", "GetCommvaultUsageData", url, "backup-admin", "secret", "10");

				Assert.Contains("1 records written for Commvault user backup-admin", output);
				var lines = File.ReadAllLines(Path.Combine(directory, "RawUsageRecords.csv"));
				// A header plus one record, with the user name written into the row.
				Assert.Equal(2, lines.Length);
				Assert.Contains("selbelix-Commvault", lines[1]);
				Assert.Contains("backup-admin", lines[1]);
			}
		}

		[Fact]
		public void GetAwsUsageData_WritesCsvOfAthenaRows()
		{
			var row = new System.Collections.Generic.Dictionary<string, string>
			{
				{ "line_item_resource_id", "i-0abc" },
				{ "line_item_usage_amount", "2.5" },
				{ "line_item_usage_start_date", "2026-12-12 00:00:00" },
				{ "line_item_usage_end_date", "2026-12-12 01:00:00" }
			};
			// Registers a row in the Athena catalog keyed by access key and region. The in-process
			// run reaches it through the same key and region.
			Amazon.Athena.AthenaCatalog.For("tool-test-key", Amazon.RegionEndpoint.USEast1).AddRows("usage_db", "usage_db", new[] { row });

			// Runs in-process because the catalog lives in this process, where a separate exe
			// could not see it.
			var output = Run(new AwsUsageCommands(), "", "GetAwsUsageData", "tool-test-key", "secret", "us-east-1", "s3://results/", "usage_db", "1", "24", "10");

			Assert.Contains("Transformed Usage Records: 1", output);
			Assert.Contains("1 records written for AWS SubscriptionId tool-test-key", output);
			var lines = File.ReadAllLines(Path.Combine(directory, "RawUsageRecords.csv"));
			Assert.Equal(2, lines.Length);
			Assert.Contains("tool-test-key", lines[1]);
			Assert.Contains("selbelix-Aws", lines[1]);
		}

		[Fact]
		public void GetAwsUsageData_MapsARowWithoutAResourceId()
		{
			// The same row twice, once with a null resource id. Both must be transformed, giving a
			// header plus two lines.
			var rows = new[] { "i-0abc", null }.Select(id => new System.Collections.Generic.Dictionary<string, string>
			{
				{ "line_item_resource_id", id },
				{ "line_item_usage_amount", "2.5" },
				{ "line_item_usage_start_date", "2026-12-12 00:00:00" },
				{ "line_item_usage_end_date", "2026-12-12 01:00:00" }
			});
			Amazon.Athena.AthenaCatalog.For("tool-test-noid", Amazon.RegionEndpoint.USEast1).AddRows("usage_db", "usage_db", rows);

			var output = Run(new AwsUsageCommands(), "", "GetAwsUsageData", "tool-test-noid", "secret", "us-east-1", "s3://results/", "usage_db", "1", "24", "10");

			Assert.Contains("Transformed Usage Records: 2", output);
			Assert.Equal(3, File.ReadAllLines(Path.Combine(directory, "RawUsageRecords.csv")).Length);
		}

		[Fact]
		public void GetCspAzureUsageData_WritesCsvOfTheSubscriptionsAzureUtilization()
		{
			var appId = Guid.NewGuid().ToString();
			// Sets up a customer and an Azure subscription with one day of usage for yesterday.
			// ids[0] is the customer and ids[1] is the subscription.
			var ids = AgentUsageSourcesTests.CspSubscriptionWithUsage(appId, "cspusage.tool.test", DateTime.UtcNow.Date.AddDays(-1));

			// All inputs are switches, read by name.
			var output = Run(new CspAzureUsageCommands(), "", "GetCspAzureUsageData", "/CustomerId:" + ids[0], "/AzureSubscriptionId:" + ids[1], "/AadAppId:" + appId,
				"/AadUsername:tool@partner.tool.test", "/AadPassword:secret", "/ResourceUrl:https://api.partnercenter.microsoft.com", "/TenantAuthority:https://login.windows.net",
				"/CommonDomain:common", "/NumberOfDaysOfUsage:1", "/NumberOfHoursOfNoUsage:24");

			Assert.Contains("Actual Usage Records: 1", output);
			Assert.Contains("1 records written for Customer id " + ids[0], output);
			var lines = File.ReadAllLines(Path.Combine(directory, "RawUsageRecords.csv"));
			Assert.Equal(2, lines.Length);
			// The row carries the Azure subscription id, not the customer id.
			Assert.Contains(ids[1], lines[1]);
			Assert.Contains("selbelix-csp", lines[1]);
		}

		[Fact]
		public void GetAzureUsageData_WritesCsvOfTheUsageAggregates()
		{
			// A day within the window the reader asks for by default (the day before the last 24 hours).
			var day = DateTime.UtcNow.AddHours(-24).Date.AddDays(-1);
			// A page size of 1 puts each record on its own page, so both rows appear only if the
			// reader fetches every page.
			using (var arm = new AzureResourceManager.UsageApiStandIn("http://127.0.0.1:18652/") { PageSize = 1 })
			{
				// Worked day: at 10:00, minus 24 hours is 10:00 the day before, and that date
				// minus one day is two days back.
				arm.AddUsage("tool-azure-sub", "/subscriptions/tool-azure-sub/resourceGroups/rg/providers/Microsoft.Compute/virtualMachines/vm-1", "meter-vm", 1.5, day);
				arm.AddUsage("tool-azure-sub", "/subscriptions/tool-azure-sub/resourceGroups/rg/providers/Microsoft.Compute/virtualMachines/vm-2", "meter-vm", 3, day);

				var output = RunExe(null, "", "GetAzureUsageData", "tool-azure-sub", Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), "secret", "http://127.0.0.1:18652");

				// Two records across two pages, plus the header, make three lines.
				Assert.Contains("2 records written for Tenant id", output);
				var lines = File.ReadAllLines(Path.Combine(directory, "RawUsageRecords.csv"));
				Assert.Equal(3, lines.Length);
				Assert.Contains("selbelix-azure", lines[1]);
				Assert.Contains("tool-azure-sub", lines[2]);
			}
		}

		[Fact]
		public void GetAzureStackAccessToken_PrintsTheTokenForTheTenantAndResource()
		{
			var tenant = Guid.NewGuid().ToString();
			// The certificate is stored for the run and removed on dispose; the tool signs in with
			// its thumbprint.
			using (var certificate = new AgentUsageSourcesTests.StoredCertificate("tool-azs-token"))
			{
				// The tenant id and resource URL must come back as the token's tid and aud claims.
				var output = RunExe(null, "", "GetAzureStackAccessToken", "azs-admin-sub", tenant, Guid.NewGuid().ToString(), certificate.Certificate.Thumbprint,
					"http://127.0.0.1:18671", "https://adminmanagement.local.azurestack.external/");

				// Takes the second dot-separated part of the printed token, which holds the
				// claims. It turns base64url into base64 by mapping '-' to '+' and '_' to '/'.
				var token = System.Text.RegularExpressions.Regex.Match(output, @"Token: [^.\s]+\.([^.\s]+)\.").Groups[1].Value.Replace('-', '+').Replace('_', '/');
				// Pads to a multiple of four: a 10-character part gets (4 - 10 % 4) % 4 = 2 '='
				// signs, and a 12-character part gets none.
				var claims = Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(token.PadRight(token.Length + (4 - token.Length % 4) % 4, '='))));
				Assert.Equal(tenant, (string)claims["tid"]);
				Assert.Equal("https://adminmanagement.local.azurestack.external/", (string)claims["aud"]);
			}
		}

		[Fact]
		public void GetAzureStackUsageData_WritesCsvOfTheSubscribersUsage()
		{
			var day = DateTime.UtcNow.AddHours(-24).Date.AddDays(-1);
			using (var certificate = new AgentUsageSourcesTests.StoredCertificate("tool-azs-usage"))
			using (var arm = new AzureResourceManager.UsageApiStandIn("http://127.0.0.1:18672/") { PageSize = 1 })
			{
				// Two subscriptions, each on its own page: one compute record and one storage
				// record.
				arm.AddUsage("tool-azs-1", "/subscriptions/tool-azs-1/resourceGroups/rg/providers/Microsoft.Compute/virtualMachines/vm-1", "meter-vm", 4, day);
				arm.AddUsage("tool-azs-2", "/subscriptions/tool-azs-2/resourceGroups/rg/providers/Microsoft.Storage/storageAccounts/st1", "meter-st", 2, day);

				var output = RunExe(null, "", "GetAzureStackUsageData", "azs-admin-sub", Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), certificate.Certificate.Thumbprint,
					"http://127.0.0.1:18672", "https://adminmanagement.local.azurestack.external/");

				Assert.Contains("2 records written for Tenant id", output);
				// Rows are split on a comma and a space, and the header's names give the column
				// indices.
				var lines = File.ReadAllLines(Path.Combine(directory, "RawUsageRecords.csv")).Select(l => l.Split(new[] { ", " }, StringSplitOptions.None)).ToList();
				var columns = lines[0].ToList();
				// Sorted by subscription id, so the assertions do not depend on the order in which
				// the pages were written.
				var rows = lines.Skip(1).OrderBy(r => r[columns.IndexOf("SubscriptionId")]).ToList();
				Assert.Equal(new[] { "tool-azs-1", "tool-azs-2" }, rows.Select(r => r[columns.IndexOf("SubscriptionId")]));
				Assert.Equal(new[] { "Microsoft.Compute", "Microsoft.Storage" }, rows.Select(r => r[columns.IndexOf("ServiceType")]));
				// Resources are keyed by the upper-cased meter id, with the quantity as a string:
				// meter-vm with 4 becomes {"METER-VM":"4"}.
				Assert.Equal("{\"METER-VM\":\"4\"}", rows[0][columns.IndexOf("ResourcesJson")]);
			}
		}
	}
}
