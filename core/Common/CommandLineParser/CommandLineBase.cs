/*
 * A plain ICommandLine holding command methods, switches and an output TextWriter. The lists start
 * null.
 */
using System.Collections.Generic;
using System.IO;

namespace SelbeLix.Common.CommandLineParser
{
	public class CommandLineBase : ICommandLine
	{
		public List<CommandMethod> Methods { get; set; }

		public List<Switch> Switches { get; set; }

		public TextWriter Writer { get; set; }
	}
}
