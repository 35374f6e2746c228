using System;
using System.Globalization;

namespace SelbeLix.Common.CommandLineParser
{
	/// <summary>
	/// A value read from the command line: a command's parameter, or the value of a switch, which
	/// has no name.
	/// </summary>
	public class CommandParam
	{
		public Type Type { get; set; }

		public string Name { get; set; }

		public bool IsOptional { get; set; }

		public object DefaultValue { get; set; }

		public static CommandParam CreateCommand(Type type, string name, bool isOptional, object defaultValue, object[] attributes)
		{
			var param = new CommandParam();
			param.Type = type;
			param.Name = name;
			param.IsOptional = isOptional;
			param.DefaultValue = defaultValue;
			return param;
		}

		public object Parse(string value)
		{
			return Convert.ChangeType(value, this.Type, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// For example "&lt;year&gt;", "[&lt;fileName&gt;]" when optional, or "&lt;String&gt;"
		/// for a switch value.
		/// </summary>
		public string GetRepresentation()
		{
			var text = "<" + (this.Name ?? this.Type.Name) + ">";
			if (this.IsOptional)
			{
				return "[" + text + "]";
			}

			return text;
		}
	}
}
