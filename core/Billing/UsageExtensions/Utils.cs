/*
 * Reads text files for the collectors and turns any failure into an ApplicationException that
 * names the path.
 */
using System;
using System.IO;

namespace SelbeLix.Billing.UsageExtensions
{
	class Utils
	{
		public static string ReadFileContents(string baseDir, string fileName)
		{
			return ReadFileContents(Path.Combine(baseDir, fileName));
		}

		public static string ReadFileContents(string filePath)
		{
			try
			{
				if (File.Exists(filePath))
				{
					return File.ReadAllText(filePath);
				}
				// This exception is caught below, so a missing file surfaces as "Error reading
				// file" with this message as its inner exception.
				throw new ApplicationException("Couldn't find file in path: " + filePath);
			}
			catch (Exception ex)
			{
				throw new ApplicationException("Error reading file in path: " + filePath, ex);
			}
		}
	}
}
