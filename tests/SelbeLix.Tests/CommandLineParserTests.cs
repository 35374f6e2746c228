using System;
using System.IO;
using SelbeLix.Billing.Tool;
using SelbeLix.Common.CommandLineParser;
using Xunit;

namespace SelbeLix.Tests
{
	/// <summary>
	/// Dispatches UtilCommands.ExportMonthUsageFromDb through ToolUtil.Main. Given the name of an
	/// existing file, the command prints that the file exists and returns before it reads the
	/// configuration or opens the database.
	/// </summary>
	public class CommandLineParserTests
	{
		public class RequiredSwitchUtilCommands : UtilCommands
		{
			[CommandLineSwitch(IsOptional = false)]
			public string Token { get; set; }
		}

		private static string Run(ICommandLine tool, params string[] args)
		{
			var output = new StringWriter();
			var consoleOut = Console.Out;
			Console.SetOut(output);
			try
			{
				var tools = new ToolUtil();
				tools.AddTool(tool);
				tools.Main(args);
			}
			finally
			{
				Console.SetOut(consoleOut);
			}

			return output.ToString();
		}

		// A relative name: an absolute path on Mono starts with "/" and would be read as a switch.
		private static string CreateFile()
		{
			var fileName = Guid.NewGuid().ToString("N") + ".csv";
			File.WriteAllText(fileName, "");
			return fileName;
		}

		[Fact]
		public void Main_RunsCommandWithArgumentsAndSwitch()
		{
			var fileName = CreateFile();
			try
			{
				var tool = new UtilCommands();

				var output = Run(tool, "exportmonthusagefromdb", "2019", "1", "USD", fileName, "/IsSkipPrompts:true");

				Assert.Contains("File: '" + fileName + "' already exists.", output);
				Assert.True(tool.IsSkipPrompts);
			}
			finally
			{
				File.Delete(fileName);
			}
		}

		[Fact]
		public void Main_MissingRequiredSwitch_PrintsErrorAndUsageWithoutRunningCommand()
		{
			var fileName = CreateFile();
			try
			{
				var output = Run(new RequiredSwitchUtilCommands(), "ExportMonthUsageFromDb", "2019", "1", "USD", fileName);

				Assert.Contains("/Token is required", output);
				Assert.Contains("Usage: ExportMonthUsageFromDb <year> <month> <currencySymbol> [<fileName>]", output);
				Assert.DoesNotContain("already exists", output);
			}
			finally
			{
				File.Delete(fileName);
			}
		}
	}
}
