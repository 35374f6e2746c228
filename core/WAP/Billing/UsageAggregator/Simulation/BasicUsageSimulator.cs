/*
 * Produces simulated usage records by replaying a semicolon-separated sample file once for each
 * requested subscription. GetUsageRecords reads the sample, then GenerateRawUsageRecords walks its
 * records in file order, moving a running clock forward by each record's start offset and deriving
 * the end time from that clock. GetTimeAfterOffset parses the offset strings. Every subscription
 * gets the same sequence of times, anchored at the start time truncated to its hour.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.SharedUtils;
using UsageRecord = SelbeLix.Billing.Contracts.UsageRecord;
using UsageRecordList = SelbeLix.Billing.Contracts.UsageRecordList;

namespace SelbeLix.WAP.Billing.UsageAggregator.Simulation
{
    /// <summary>
    /// Reads Basic Simulation Usage Records from given Sample and generates simulation records 
    /// on the fly for each given subscription - time offset is preserved from the sample
    /// </summary>
    public class BasicUsageSimulator : UsageSimulatorBase
    {
        protected readonly string _sampleUsageDir;
        /// <summary>
        /// Optional file name; when null, the name is built from the runtime type at call time.
        /// </summary>
        private readonly string fileName;

        public BasicUsageSimulator(string sampleUsageDir, string fileName = null)
        {
            _sampleUsageDir = sampleUsageDir;
            this.fileName = fileName;
        }

        public override UsageRecordList GetUsageRecords(DateTime start, DateTime end, ICollection<string> subscriptions)
        {
            // Read Sample Usage
            var usageRecords = new UsageRecordList();
            // GetType() is the runtime type, so a subclass without an explicit file name reads its
            // own TypeName.csv, e.g. BasicUsageSimulator.csv here.
            string sampleUsageFile = Path.Combine(_sampleUsageDir, fileName ?? (GetType().Name + ".csv"));
            var csvReader = new UsageRecordCsvHelper(";");

            // Read Sample Simulation Records
            var sampleRecords = csvReader.ReadSampleRecords(sampleUsageFile);

            // Generate records for each subscription
            foreach (var subscription in subscriptions)
            {
                // The file is read once per call and every subscription replays the same sample,
                // so three subscriptions and a ten-record sample give thirty records, grouped by
                // subscription.
                var planUsages = GenerateRawUsageRecords(sampleRecords, start, end, subscription);
                usageRecords.AddRange(planUsages);
            }

            // An empty subscriptions collection yields an empty list, though the sample file is
            // still read.
            return usageRecords;
        }

        /// <summary>
        /// Generates usage records from the sample records in their order,
        /// starting at the given start time
        /// </summary>
        private static List<UsageRecord> GenerateRawUsageRecords(List<SimulationUsageRecord> sampleRecords, DateTime start, DateTime end, string subscription)
        {
            // Truncate to the hour
            var time = start.GetDateTimeAtThisHour();

            var usageRecords = new List<UsageRecord>();

            foreach (var sampleRecord in sampleRecords)
            {
                // Start offsets accumulate, so each record starts relative to the previous
                // record's start: from 10:00, offsets h1 then h2 give starts 11:00 and 13:00.
                time = GetTimeAfterOffset(time, sampleRecord.StartTimeOffset);
                // The end offset is relative to this record's own start and does not move the
                // running clock; a start of 11:00 with end offset 3600 ends at 12:00.
                var endTime = GetTimeAfterOffset(time, sampleRecord.EndTimeOffset);

                var usageRecord = new UsageRecord()
                {
                    StartTime = time,
                    EndTime = endTime,
                    Properties = sampleRecord.Properties,
                    ProviderName = sampleRecord.ProviderName,
                    ResourceId = sampleRecord.ResourceId,
                    Resources = sampleRecord.Resources,
                    ServiceType = sampleRecord.ServiceType,
                    SubscriptionId = subscription
                };

                usageRecords.Add(usageRecord);
            }

            return usageRecords;
        }

        private static DateTime GetTimeAfterOffset(DateTime time, string offset)
        {
            // A sample row with a missing offset throws here, and the exception ends the whole
            // GetUsageRecords call.
            if (string.IsNullOrWhiteSpace(offset))
            {
                throw new ArgumentNullException("Time Offset is empty");
            }

            // Check if there is a time specifier
            switch (offset.ElementAt(0).ToString().ToLower())
            {
                // A leading d or D means the rest is a day count, which may be fractional: d1.5
                // adds 36 hours.
                case "d":
                    var days = Convert.ToDouble(offset.Substring(1));
                    return time.AddDays(days);

                case "h":
                    var hours = Convert.ToDouble(offset.Substring(1));
                    return time.AddHours(hours);

                default:
                    var seconds = Convert.ToDouble(offset);
                    return time.AddSeconds(seconds);
            }
        }
    }
}
