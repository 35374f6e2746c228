using System;

namespace SelbeLix.Common.CommandLineParser
{
	/// <summary>
	/// Marks a public method of a command set as a command. Group heads the method in the command
	/// list.
	/// </summary>
	public class CommandLineAttribute : Attribute
	{
		public string Group { get; set; }
	}
}
