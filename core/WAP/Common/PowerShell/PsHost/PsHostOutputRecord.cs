using System;

namespace SelbeLix.WAP.Common.PowerShell.PsHost
{
	/// <summary>
	/// PS host output record.
	/// </summary>
	public class PsHostOutputRecord
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PsHostOutputRecord"/> class.
		/// </summary>
		public PsHostOutputRecord()
		{
			// MinValue marks a record whose time was never set; GetRecord does not fill it in.
			Timestamp = DateTime.MinValue;
		}

		/// <summary>
		/// The timestamp
		/// </summary>
		private DateTime timestamp;
		/// <summary>
		/// Gets or sets the timestamp.
		/// </summary>
		/// <value>
		/// The timestamp.
		/// </value>
		public DateTime Timestamp { get => timestamp; set => timestamp = value; }

		/// <summary>
		/// The text
		/// </summary>
		private string recordText;
		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		/// <value>
		/// The text.
		/// </value>
		public string Text { get => recordText; set => recordText = value; }

		/// <summary>
		/// The background color
		/// </summary>
		private ConsoleColor? backgroundColor;
		/// <summary>
		/// Gets or sets the color of the background.
		/// </summary>
		/// <value>
		/// The color of the background.
		/// </value>
		public ConsoleColor? BackgroundColor { get => backgroundColor; set => backgroundColor = value; }

		/// <summary>
		/// The foreground color
		/// </summary>
		private ConsoleColor? foregroundColor;
		/// <summary>
		/// Gets or sets the color of the foreground.
		/// </summary>
		/// <value>
		/// The color of the foreground.
		/// </value>
		public ConsoleColor? ForegroundColor { get => foregroundColor; set => foregroundColor = value; }

		/// <summary>
		/// The record type
		/// </summary>
		private PsHostOutputRecordType recordType;
		/// <summary>
		/// Gets or sets the type of the record.
		/// </summary>
		/// <value>
		/// The type of the record.
		/// </value>
		public PsHostOutputRecordType RecordType { get => recordType; set => recordType = value; }

		/// <summary>
		/// Gets the write record.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>PSHostOutputRecord instance having Write record type</returns>
		public static PsHostOutputRecord GetWriteRecord(string text)
		{
			// Write, Debug, Verbose, Error and Output helpers all funnel into GetRecord and differ
			// only in the record type.
			return GetRecord(text, PsHostOutputRecordType.Write);
		}

		/// <summary>
		/// Gets the debug record.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>PSHostOutputRecord instance having Debug record type</returns>
		public static PsHostOutputRecord GetDebugRecord(string text)
		{
			return GetRecord(text, PsHostOutputRecordType.Debug);
		}

		/// <summary>
		/// Gets the verbose record.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>PSHostOutputRecord instance having Verboase record type</returns>
		public static PsHostOutputRecord GetVerboseRecord(string text)
		{
			return GetRecord(text, PsHostOutputRecordType.Verbose);
		}

		/// <summary>
		/// Gets the error record.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>PSHostOutputRecord instance having Error record type</returns>
		public static PsHostOutputRecord GetErrorRecord(string text)
		{
			return GetRecord(text, PsHostOutputRecordType.Error);
		}

		/// <summary>
		/// Gets the output record.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <returns>PSHostOutputRecord instance having Output record type</returns>
		public static PsHostOutputRecord GetOutputRecord(string text)
		{
			return GetRecord(text, PsHostOutputRecordType.OutputData);
		}

		/// <summary>
		/// Gets the record.
		/// </summary>
		/// <param name="text">The text.</param>
		/// <param name="recordType">Type of the record.</param>
		/// <returns>PSHostOutputRecord instance</returns>
		public static PsHostOutputRecord GetRecord(string text,PsHostOutputRecordType recordType)
		{
			// Colors stay null and Timestamp stays MinValue; callers that need them must set them
			// after creation.
			return new PsHostOutputRecord { Text = text, RecordType = recordType };
		}
	}
}
