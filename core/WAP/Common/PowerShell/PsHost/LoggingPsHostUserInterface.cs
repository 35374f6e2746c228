/*
 * Captures everything a PowerShell script writes. Each written value becomes a PsHostOutputRecord
 * stamped with UTC time, which goes into a list and is also appended as a line to one text buffer.
 * WriteLine, WriteErrorLine and ReadHostOutput take single values, while AddErrorRecords and
 * AddOutputRecords take event arguments carrying NewRecords and add one record per item. Every
 * path ends in Add, which changes both stores under one lock, so Output and Records always
 * describe the same writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Host;
using System.Text;

namespace SelbeLix.WAP.Common.PowerShell.PsHost
{
	/// <summary>
	/// Host user interface that keeps what a script writes: the text (Output) and one timestamped
	/// record per line (Records), for the script operations' host output.
	/// </summary>
	public class LoggingPsHostUserInterface : PSHostUserInterface
	{
		private readonly PSHostRawUserInterface rawUserInterface;
		private readonly StringBuilder output = new StringBuilder();
		private readonly List<PsHostOutputRecord> records = new List<PsHostOutputRecord>();

		public LoggingPsHostUserInterface(PSHostRawUserInterface rawUserInterface)
		{
			this.rawUserInterface = rawUserInterface;
		}

		public override PSHostRawUserInterface RawUI => rawUserInterface;

		/// <summary>
		/// Locks the same object that Add locks, so the text never shows a line the list lacks.
		/// Each read builds a new string.
		/// </summary>
		public string Output { get { lock (records) return output.ToString(); } }

		/// <summary>
		/// Returns a copy of the list, so a caller can enumerate it while the script keeps writing.
		/// </summary>
		public List<PsHostOutputRecord> Records { get { lock (records) return records.ToList(); } }

		public void WriteLine(string value) => Add(PsHostOutputRecord.GetWriteRecord(value));

		public void WriteErrorLine(string value) => Add(PsHostOutputRecord.GetErrorRecord(value));

		/// <summary>
		/// A null value gives a record with null text; AppendLine(null) then adds only a line
		/// break.
		/// </summary>
		public void ReadHostOutput(PSObject value) => Add(PsHostOutputRecord.GetOutputRecord(value?.ToString()));

		public void AddErrorRecords(object sender, DataAddedEventArgs e)
		{
			foreach (var item in e.NewRecords) WriteErrorLine(item?.ToString());
		}

		public void AddOutputRecords(object sender, DataAddedEventArgs e)
		{
			// Items are added one at a time, each taking the lock and its own timestamp.
			foreach (var item in e.NewRecords) Add(PsHostOutputRecord.GetOutputRecord(item?.ToString()));
		}

		private void Add(PsHostOutputRecord record)
		{
			// The timestamp is taken before the lock. Under contention, list order can therefore
			// differ slightly from timestamp order.
			record.Timestamp = DateTime.UtcNow;
			lock (records)
			{
				records.Add(record);
				output.AppendLine(record.Text);
			}
		}
	}
}
