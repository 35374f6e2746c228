using System;

namespace SelbeLix.Common.CommandLineParser
{
	/// <summary>
	/// Bad command-line input. ToolUtil prints the message and the command's usage.
	/// </summary>
	public class InputException : Exception
	{
		public InputException(string message)
			: base(message)
		{
		}
	}
}
