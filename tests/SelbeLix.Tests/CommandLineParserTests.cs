/*
 * Runs a command object through ToolUtil.Main with console output captured. It checks that
 * positional arguments and /Name:value switches reach the object's properties, and that a missing
 * required switch stops the command before it runs.
 */
using System;
using System.IO;
using SelbeLix.Billing.Tool;
using SelbeLix.Common.CommandLineParser;
using Xunit;

namespace SelbeLix.Tests
{
	/// <summary>
	/// Dispatches VConnectUsageApiCommands.GetVConnectRawUsage through ToolUtil.Main. An endpoint
	/// that is not a URI makes the command log its error and report no records, without any
	/// network call.
	/// </summary>
	public class CommandLineParserTests
	{
		/// <summary>
		/// Marking Token as not optional makes Main refuse the command when that switch is absent.
		/// </summary>
		public class RequiredSwitchVConnectCommands : VConnectUsageApiCommands
		{
			[CommandLineSwitch(IsOptional = false)]
			public string Token { get; set; }
		}

		private static string Run(ICommandLine tool, params string[] args)
		{
			var output = new StringWriter();
			var consoleOut = Console.Out;
			// Main writes to the console, so Console.Out is swapped for a StringWriter and
			// restored in finally even if Main throws.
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

		[Fact]
		public void Main_RunsCommandWithArgumentsAndSwitch()
		{
			var tool = new VConnectUsageApiCommands();

			// The command name is given lower-case here and mixed-case in the other test; both are
			// recognized.
			var output = Run(tool, "getvconnectrawusage", "5", "2", "/VConnectApiEndpoint:not-a-uri", "/Username:admin");

			Assert.Equal("not-a-uri", tool.VConnectApiEndpoint);
			Assert.Equal("admin", tool.Username);
			Assert.Contains("GetVConnectRawUsage Resulted in error.", output);
			Assert.Contains("Usage records count: 0", output);
		}

		[Fact]
		public void Main_MissingRequiredSwitch_PrintsErrorAndUsageWithoutRunningCommand()
		{
			var output = Run(new RequiredSwitchVConnectCommands(), "GetVConnectRawUsage", "5", "2", "/VConnectApiEndpoint:not-a-uri");

			Assert.Contains("/Token is required", output);
			Assert.Contains("Usage: GetVConnectRawUsage", output);
			Assert.DoesNotContain("Usage records count", output);
		}
	}
}
