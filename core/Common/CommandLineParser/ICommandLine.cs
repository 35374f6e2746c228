using System.Collections.Generic;
using System.IO;

namespace SelbeLix.Common.CommandLineParser
{
	/// <summary>
	/// A command set. ToolUtil.AddTool fills Methods and Switches and hands over its Writer.
	/// </summary>
	public interface ICommandLine
	{
		List<CommandMethod> Methods { get; set; }

		List<Switch> Switches { get; set; }

		TextWriter Writer { get; set; }
	}
}
