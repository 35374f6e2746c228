using System;
using System.IO;
using System.Text;

namespace SelbeLix.Common.CommandLineParser
{
	/// <summary>
	/// Writes to whatever Console.Out is at the time of each write.
	/// </summary>
	public class ConsoleWriter : TextWriter
	{
		public override Encoding Encoding
		{
			get { return Console.OutputEncoding; }
		}

		public override void Write(char value)
		{
			Console.Write(value);
		}

		public override void Write(string value)
		{
			Console.Write(value);
		}
	}
}
