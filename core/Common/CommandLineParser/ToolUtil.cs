using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelbeLix.Common.CommandLineParser
{
	/// <summary>
	/// Holds the registered command sets and runs the command named by the first plain argument.
	/// Arguments starting with "/" are switches of that command's set.
	/// </summary>
	public class ToolUtil
	{
		private readonly List<ICommandLine> tools = new List<ICommandLine>();

		public TextWriter Writer { get; set; } = new ConsoleWriter();

		public void AddTool(ICommandLine tool)
		{
			CommandMethod.ToolAssembly = tool.GetType().Assembly;
			tool.Writer = this.Writer;
			tool.Methods = CommandMethod.GetCommandMethods(tool);
			tool.Switches = Switch.GetCommandSwitches(tool);
			this.tools.Add(tool);
		}

		/// <summary>
		/// Bad input prints the error and the command's usage. Exceptions thrown by the command
		/// itself reach the caller.
		/// </summary>
		public void Main(string[] args)
		{
			var values = args.Where(a => !a.StartsWith("/")).ToArray();
			if (values.Length > 0)
			{
				// Command names match case-insensitively; the first registered set wins.
				foreach (var tool in this.tools)
				{
					var method = tool.Methods.FirstOrDefault(m => String.Equals(m.Method.Name, values[0], StringComparison.OrdinalIgnoreCase));
					if (method != null)
					{
						try
						{
							this.SetSwitches(tool, args.Where(a => a.StartsWith("/")));
							method.Invoke(values.Skip(1).ToArray());
						}
						catch (InputException ex)
						{
							this.Writer.WriteLine(ex.Message);
							this.PrintUsage(tool, method);
						}
						return;
					}
				}
			}

			this.PrintCommands();
		}

		/// <summary>
		/// "/Name:value" passes value, "/Name" passes null; the name matches case-insensitively.
		/// </summary>
		private void SetSwitches(ICommandLine tool, IEnumerable<string> switchArgs)
		{
			var given = new List<Switch>();
			foreach (var arg in switchArgs)
			{
				var parts = arg.Substring(1).Split(new[] { ':' }, 2);
				var @switch = tool.Switches.FirstOrDefault(s => String.Equals(s.SwitchName, parts[0], StringComparison.OrdinalIgnoreCase));
				if (@switch == null)
				{
					throw new InputException("Unknown switch " + arg);
				}

				@switch.Invoke(parts.Length > 1 ? parts[1] : null);
				given.Add(@switch);
			}

			var missing = tool.Switches.FirstOrDefault(s => !s.IsOptional && !given.Contains(s));
			if (missing != null)
			{
				throw new InputException("/" + missing.SwitchName + " is required");
			}
		}

		private void PrintUsage(ICommandLine tool, CommandMethod method)
		{
			this.Writer.WriteLine("Usage: " + String.Join(" ", new[] { method.GetRepresentation() }.Concat(tool.Switches.Select(s => s.GetRepresentation()))));
			if (method.CommentData.Summary != null)
			{
				this.Writer.WriteLine(method.CommentData.Summary);
			}

			foreach (var parameter in method.CommentData.Parameters)
			{
				this.Writer.WriteLine("  " + parameter.Key + ": " + parameter.Value);
			}

			foreach (var @switch in tool.Switches.Where(s => s.CommentData.Summary != null))
			{
				this.Writer.WriteLine("  /" + @switch.SwitchName + ": " + @switch.CommentData.Summary);
			}
		}

		/// <summary>
		/// Lists each command once, under its group, with the first line of its summary. Command
		/// sets deriving from another registered set inherit its commands, hence the de-duplication.
		/// </summary>
		private void PrintCommands()
		{
			var methods = this.tools.SelectMany(t => t.Methods).GroupBy(m => m.Method.Name).Select(g => g.First());
			foreach (var group in methods.GroupBy(m => m.Group))
			{
				this.Writer.WriteLine(group.Key + ":");
				foreach (var method in group)
				{
					this.Writer.WriteLine("  " + method.GetRepresentation());
					if (method.CommentData.Summary != null)
					{
						this.Writer.WriteLine("      " + method.CommentData.Summary.Trim().Split('\n')[0].Trim());
					}
				}
			}
		}
	}
}
