/*
 * Holds the carriage-return character as a named shared constant.
 */
namespace SelbeLix.Common.CommandLineParser
{
	public static class Constants
	{
		public const char CR = '\r';
	}
}
