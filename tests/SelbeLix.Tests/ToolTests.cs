using System;
using System.IO;
using Newtonsoft.Json;
using SelbeLix.Billing.Tool;
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Xunit;

namespace SelbeLix.Tests
{
	/// <summary>
	/// The billing tool's jobs that run here (local files, AWS usage through the Athena stand-in),
	/// run through ToolUtil.Main in a scratch directory with their console input given.
	/// </summary>
	public class ToolTests : IDisposable
	{
		private readonly string oldDirectory = Directory.GetCurrentDirectory();
		private readonly string directory = Path.Combine(Path.GetTempPath(), "tooltests-" + Guid.NewGuid().ToString("N"));

		public ToolTests()
		{
			Directory.CreateDirectory(directory);
			Directory.SetCurrentDirectory(directory);
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(oldDirectory);
			// Without MONO_IOMAP the jobs' "\\" paths name files beside the scratch directory.
			foreach (var file in Directory.GetFiles(Path.GetTempPath(), Path.GetFileName(directory) + "\\*"))
				File.Delete(file);
			Directory.Delete(directory, true);
		}

		private static string Run(ICommandLine tool, string input, params string[] args)
		{
			var output = new StringWriter();
			var consoleOut = Console.Out;
			var consoleIn = Console.In;
			Console.SetOut(output);
			Console.SetIn(new StringReader(input));
			try
			{
				var tools = new ToolUtil();
				tools.AddTool(tool);
				tools.Main(args);
			}
			finally
			{
				Console.SetOut(consoleOut);
				Console.SetIn(consoleIn);
			}

			return output.ToString();
		}

		[Fact]
		public void GetTierDiscountJsonDataInFile_WritesTiersFromBaseline()
		{
			var output = Run(new TierDiscountCommands(), "1000\n2\n30\n12\n-30\n-12\n", "GetTierDiscountJsonDataInFile");

			var fileName = Directory.GetCurrentDirectory() + @"\TierDiscountData.txt";
			Assert.Contains("Tier Discount Json Data Writen In File - " + fileName, output);
			var td = JsonConvert.DeserializeObject<TierDiscount>(File.ReadAllText(fileName));
			Assert.Equal(1000m, td.BaseLine);
			Assert.Equal(new[] { 700m, 1300m }, td.TierDiscountRate.ConvertAll(t => t.Start));
			Assert.Equal(new[] { -12m, 12m }, td.TierDiscountRate.ConvertAll(t => t.DiscountPercent));
		}

		[Fact]
		public void ResetUsageCostForMAS_WithoutStartTime_PrintsWhatIsMissingAndUsage()
		{
			var output = Run(new SqlCommands(), "", "ResetUsageCostForMAS", "/IsSkipPrompts:true");

			Assert.Contains("startTime requires input", output);
			Assert.Contains("Usage: ResetUsageCostForMAS", output);
			Assert.DoesNotContain("Executing On", output);
		}

		[Fact]
		public void CreateAzureStackPricingJson_WritesProfileFromWorkbook()
		{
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

			var output = Run(new AzureStackApiCommands(), "pricing\n", "CreateAzureStackPricingJson");

			Assert.Contains("pricing.xlsx", output);
			Assert.Contains("Meters Updated", output);
			var profile = JsonConvert.DeserializeObject<PricingProfileJson>(File.ReadAllText(Directory.GetCurrentDirectory() + "\\New Azure Stack Profile.json"));
			Assert.Equal("New Azure Stack Profile", profile.ProfileName);
			var resource = Assert.Single(profile.Resources);
			Assert.Equal("meter-1", resource.MeteredResourceName);
			Assert.Equal(12.5m, resource.MonthlyUnitPrice);
			Assert.True(resource.IsCollectionEnabled);
			Assert.Equal("A1", resource.FilterProperties["Size"]);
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
			Amazon.Athena.AthenaCatalog.For("tool-test-key", Amazon.RegionEndpoint.USEast1).AddRows("usage_db", "usage_db", new[] { row });

			var output = Run(new AwsUsageCommands(), "", "GetAwsUsageData", "tool-test-key", "secret", "us-east-1", "s3://results/", "usage_db", "1", "24", "10");

			Assert.Contains("Transformed Usage Records: 1", output);
			Assert.Contains("1 records written for AWS SubscriptionId tool-test-key", output);
			var lines = File.ReadAllLines(Path.Combine(directory, "RawUsageRecords.csv"));
			Assert.Equal(2, lines.Length);
			Assert.Contains("tool-test-key", lines[1]);
			Assert.Contains("selbelix-Aws", lines[1]);
		}
	}
}
