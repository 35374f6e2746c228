using System.Collections.Generic;

namespace SelbeLix.Common.CommandLineParser
{
	/// <summary>
	/// Help text read from the XML documentation file. Parameters holds each param name with its
	/// description.
	/// </summary>
	public class CommandData
	{
		public string Summary { get; set; }

		public string Remarks { get; set; }

		public KeyValuePair<string, string>[] Parameters { get; set; }
	}
}
