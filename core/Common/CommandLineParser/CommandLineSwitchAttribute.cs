using System;

namespace SelbeLix.Common.CommandLineParser
{
	/// <summary>
	/// Marks a property of a command set as a switch, set with "/Name:value", or with "/Name"
	/// alone when SetTo is given.
	/// </summary>
	public class CommandLineSwitchAttribute : Attribute
	{
		public string Name { get; set; }

		// Switches are optional unless marked otherwise; the command sets read an unset switch
		// as the property's default.
		public bool IsOptional { get; set; } = true;

		public object SetTo { get; set; }

		public bool IsShowInGenericHelp { get; set; }
	}
}
