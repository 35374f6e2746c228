/*
 * Keeps command output in a static in-memory map keyed by command id, and supplies a TextWriter
 * that forwards tool output to System.Diagnostics.Trace.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.AgentService.Commands
{
	public static class CommandResultWriter
	{
		private static readonly Dictionary<string, string> CommandResults = new Dictionary<string, string>();
		public static CommandTraceWriter TraceWriter = new CommandTraceWriter();

		public static string Get(string commandId)
		{
			if (CommandResults.ContainsKey(commandId))
				return CommandResults[commandId];
			return null;
		}

		public static void Add(string commandId, string result)
		{
			ClearIfMax();
			// Dictionary.Add throws if the id already has a result; Update overwrites instead.
			CommandResults.Add(commandId, result);
		}

		public static void Update(string commandId, string result)
		{
			ClearIfMax();
			CommandResults[commandId] = result;
		}


		private static void ClearIfMax()
		{
			// Once more than 1000 results are held, the whole map is emptied before the next
			// insert, so older unread results are lost.
			if (CommandResults.Count > 1000)
			{
				CommandResults.Clear();
			}
		}


	}

	public class CommandTraceWriter : System.IO.TextWriter
	{
		public CommandTraceWriter()
		{
		}

		public override void Write(String message)
		{
			System.Diagnostics.Trace.Write(message);
		}

		public override void WriteLine(string message)
		{
			System.Diagnostics.Trace.WriteLine(message);
		}

		public override System.Text.Encoding Encoding
		{
			get { return System.Text.Encoding.UTF8; }
		}
	}
}
