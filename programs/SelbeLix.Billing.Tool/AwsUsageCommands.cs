/*
 * Reads AWS usage rows in batches through AwsUsageReader, turns each row into a RawUsageRecordsOut
 * and writes the collected records to a CSV file, printing progress and totals to the console.
 * GetAwsUsageData drives a loop that calls ReadAndPersist, passing the last id of each batch into
 * the next read. ReadAndPersist maps each batch through MapToUsageRecords and MapToUsageRecordData
 * into one shared list, which WriteToCsv writes out at the end. Mapping reads
 * _adminSubscriptionId, so GetAwsUsageData must set that field before any batch is read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.AWS;
using Amazon.Athena.Model;

namespace SelbeLix.Billing.Tool
{
    /// <summary>
    /// Class to get AWS Usage commands
    /// </summary>
    public class AwsUsageCommands : CommandLineBase
    {
        /// <summary>
        /// The administrator subscription identifier
        /// </summary>
        private string _adminSubscriptionId;

        /// <summary>
        /// To get aws usage data
        /// </summary>
        /// <param name="awsAccessKey">The aws access key.</param>
        /// <param name="aWSAccessSecretKey">Secret Access key</param>
        /// <param name="regionEndPoint">The REGIONEND point.</param>
        /// <param name="outputLocation">The output location.</param>
        /// <param name="awsDatabase">The aws database.</param>
        /// <param name="numberOfDaysOfUsage">The number of days of usage.</param>
        /// <param name="numberOfHoursOfNoUsage">The number of hours of no usage.</param>
        /// <param name="takeBatchSize">Size of the take batch.</param>
        [CommandLine(Group = "AWS Usage Data")]
        public void GetAwsUsageData(
            string awsAccessKey = "<aws-access-key>",
            string aWSAccessSecretKey = "<aws-secret-access-key>",
            string regionEndPoint = "us-east-1",
            string outputLocation = "s3://example-usage-report/athena-api-result/",
            string awsDatabase = "example_usage",
            string numberOfDaysOfUsage = "1",
            string numberOfHoursOfNoUsage = "24",
            string takeBatchSize = "1000")
        {
            // The access key is stored here and stamped as SubscriptionId on every mapped record,
            // and it is shown in the progress and summary messages.
            this._adminSubscriptionId = awsAccessKey;

            // Shared list that ReadAndPersist appends to on every batch, so it holds the records
            // of all batches when the loop ends.
            List<RawUsageRecordsOut> usageRecordsTransformed = new List<RawUsageRecordsOut>();

            // Act
            var reader = new AwsUsageReader(new TrisulLogWriter());

            // The reader receives every switch except the batch size as strings under these keys;
            // the batch size is passed to each Read call instead.
            IDictionary<string, string> parameters = new Dictionary<string, string>()
            {
                {"AWSAccessKey",                awsAccessKey },
                {"AWSAccessSecretKey",          aWSAccessSecretKey },
                {"RegionEndPoint",              regionEndPoint },
                {"NumberOfDaysOfUsage",         numberOfDaysOfUsage },
                {"NumberOfHoursOfNoUsage",      numberOfHoursOfNoUsage },
                {"OutputLocation",              outputLocation},
                {"AWSDatabase",                 awsDatabase }
            };

            reader.Initialize(parameters);
            // The batch-size switch arrives as a string, and the TryParseInt extension converts
            // it, with 0 as its fallback argument.
            int batchSize = takeBatchSize.TryParseInt(0);
            string lastUsageIdString = null;

            // read first batch
            SourceDataCollection<Dictionary<Datum, Datum>> awsUsageRecords = new SourceDataCollection<Dictionary<Datum, Datum>>();
            int totalUsageRecordCount = 0;

            Console.WriteLine("Reading Records");

            // The last id returned by each batch is the starting point of the next read, so three
            // reads of 1000, 1000 and 350 rows give totalUsageRecordCount 2350.
            do
            {
                awsUsageRecords = ReadAndPersist(reader, lastUsageIdString, batchSize, usageRecordsTransformed, this._adminSubscriptionId);

                // A batch with null Data ends the loop at once, before its LastId can replace the
                // previous cursor.
                if (awsUsageRecords.Data == null)
                {
                    break;
                }

                // An empty but non-null batch adds zero here, and the loop then depends only on
                // IsSuspendProcessing to stop.
                totalUsageRecordCount += awsUsageRecords.Data.Count;
                lastUsageIdString = awsUsageRecords.LastId;
            }
            while (!awsUsageRecords.IsSuspendProcessing);

            // The CSV is written only when at least one record was mapped. Each input row maps to
            // exactly one record, so both printed counts agree.
            if (!usageRecordsTransformed.IsNullOrEmpty())
            {
                var totalUsageRecordCountMessage = string.Format("\nActual Usage Records: {0}\n", totalUsageRecordCount);
                Console.WriteLine(totalUsageRecordCountMessage);

                var totalUsageRecordCountAfterTransformMessage = string.Format("\nTransformed Usage Records: {0}\n", usageRecordsTransformed.Count);
                Console.WriteLine(totalUsageRecordCountAfterTransformMessage);
                // A failure while writing the file is reported but does not stop the run, so the
                // summary below is still printed.
                try
                {
                    WriteToCsv(usageRecordsTransformed);
                }
                catch (Exception exception)
                {
                    ConsoleWrite.Error(string.Format("Error in writing usage data \n {0}",exception));
                }
               
            }

            var awsAggregationStatusDetails = string.Format("AwsUsageProcessor: Run completed.  {0} records written for AWS SubscriptionId {1}", totalUsageRecordCount, this._adminSubscriptionId);
            ConsoleWrite.Success(awsAggregationStatusDetails);
        }

        /// <summary>
        /// Write to csv
        /// </summary>
        /// <param name="usageRecordsTransformed"></param>
        private  static void WriteToCsv(List<RawUsageRecordsOut> usageRecordsTransformed)
        {   
            Type type = typeof(RawUsageRecordsOut);
            List<string> toExclude = new List<string>();
            toExclude.Add("Properties");
            toExclude.Add("Resources");
            // Properties and Resources are dictionaries, so they are left out of the columns. The
            // rest are sorted by name, and the header and every row use that same order.
            var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(property => !toExclude.Contains(property.Name)).OrderBy(p => p.Name);

            // The relative path puts the file in the current working directory, and an existing
            // file of that name is overwritten rather than appended to.
            using (var file = new StreamWriter(@"RawUsageRecords.csv"))
            {
                file.WriteLine(String.Join(", ", properties.Select(p => p.Name)));

                foreach (var usageRecord in usageRecordsTransformed)
                {
                    // String.Join writes null property values as empty fields.
                    file.WriteLine(String.Join(", ", properties.Select(p => p.GetValue(usageRecord, null))));

                }
            }
        }


        /// <summary>
        /// Reads the and persist.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="lastUsageIdData">The last usage identifier.</param>
        /// <param name="readBatchSize">Size of the read batch.</param>
        /// <param name="usageRecordsTransformed"></param>
        /// <param name="awsAccessId">The aws access identifier.</param>
        /// <returns></returns>
        private SourceDataCollection<Dictionary<Datum, Datum>> ReadAndPersist(AwsUsageReader reader, string lastUsageIdData, int readBatchSize, List<RawUsageRecordsOut> usageRecordsTransformed, string awsAccessId) 
        {
            // If Read throws, the error is printed and this newly created collection is returned
            // in place of the failed batch.
            var awsUsageRecords = new SourceDataCollection<Dictionary<Datum, Datum>>();

            try
            {
                awsUsageRecords = reader.Read(lastUsageIdData, readBatchSize);
            }
            catch (Exception exception)
            {
                ConsoleWrite.Error(string.Format("Error reading usage data \n {0}", exception));
            }

            // An empty or missing batch is handed back unmapped, so the caller still sees its
            // Data, LastId and IsSuspendProcessing.
            if (awsUsageRecords.Data == null || awsUsageRecords.Data.Count == 0) return awsUsageRecords;

            // One record is appended for each row, in the order the rows were read.
            usageRecordsTransformed.AddRange(MapToUsageRecords(awsUsageRecords.Data));

            string awsAggregationStatusDetails = "AwsUsageProcessor - " + awsUsageRecords.LastId + " saved for AWS SubscriptionId " + awsAccessId;

            ConsoleWrite.Success(awsAggregationStatusDetails);
            return awsUsageRecords;
        }

        /// <summary>
        /// Maps to usage records.
        /// </summary>
        /// <param name="awsUsageRecords">The aws usage records.</param>
        /// <returns></returns>
        private List<RawUsageRecordsOut> MapToUsageRecords(ICollection<Dictionary<Datum, Datum>> awsUsageRecords)
        {
            List<RawUsageRecordsOut> usageRecordsTransformed = new List<RawUsageRecordsOut>();
            
            usageRecordsTransformed.AddRange(awsUsageRecords.Select(MapToUsageRecordData));

            return usageRecordsTransformed;
        }

        /// <summary>
        /// Maps to usage record data.
        /// </summary>
        /// <param name="awsUtilization">The aws utilization.</param>
        /// <returns></returns>
        private RawUsageRecordsOut MapToUsageRecordData(Dictionary<Datum, Datum> awsUtilization)
        {
            // The value set by GetAwsUsageData is read here, so mapping before that assignment
            // would leave SubscriptionId unset.
            var subscriptionId = this._adminSubscriptionId;
            var usageRecord = new RawUsageRecordsOut
            {
                SubscriptionId = subscriptionId,
                ProviderName = "selbelix-Aws",
                ServiceType = "AWSUsage",
                Properties =GetAwsUsageProperties(awsUtilization),
                Resources = GetAwsUsageRecordResources(awsUtilization),
                StartTime =GetValueFromDictionary( awsUtilization, "line_item_usage_start_date").ToDateTime(),
                EndTime = GetValueFromDictionary(awsUtilization, "line_item_usage_end_date").ToDateTime(),
                UsageSourceString = UsageSourceEnum.Aws.ToString()
            };

            return usageRecord;
        }

        /// <summary>
        /// Gets the aws usage record resources.
        /// </summary>
        /// <param name="awsUtilization">The aws utilization.</param>
        /// <returns></returns>
        private static Dictionary<string, string> GetAwsUsageRecordResources( Dictionary<Datum, Datum> awsUtilization)
        {
            // A null row gives null Resources rather than an empty dictionary.
            if (awsUtilization == null) return null;

            // Builds a single entry keyed by the upper-cased resource id, with the usage amount as
            // its value. A row with id "i-0abc" and amount "2.5" gives {"I-0ABC": "2.5"}. A
            // missing id becomes an empty key.
            var quantity = new Dictionary<string, string>
            {
                { (GetValueFromDictionary(awsUtilization, "line_item_resource_id") ?? string.Empty).ToUpper(), GetValueFromDictionary(awsUtilization, "line_item_usage_amount").ToString(CultureInfo.InvariantCulture) }
            };

            return quantity;
        }

        /// <summary>
        /// Gets the aws usage properties.
        /// </summary>
        /// <param name="awsUtilization">The aws utilization.</param>
        /// <returns></returns>
        private static Dictionary<string, string> GetAwsUsageProperties(Dictionary<Datum, Datum> awsUtilization)
        {
            if (awsUtilization == null) return null;

            // Copies every column of the row as name and value text, using VarCharValue on both
            // sides. ToDictionary throws if two column names are equal or a name comes out null.
            return Enumerable.Range(0, awsUtilization.Count).ToDictionary( i => awsUtilization.Keys.ElementAt(i)?.VarCharValue?.ToString(),
                                                                          j => awsUtilization[awsUtilization.Keys.ElementAt(j)]?.VarCharValue?.ToString());
        }

        /// <summary>
        /// Gets the value from dictionary.
        /// </summary>
        /// <param name="awsUtilization">The aws utilization.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        private static string GetValueFromDictionary(Dictionary<Datum, Datum> awsUtilization, string key)
        {
            // The column must exist in the row: with no match, FirstOrDefault yields a default
            // pair whose Value is null, and reading VarCharValue from it throws
            // NullReferenceException.
            return awsUtilization.FirstOrDefault(s => s.Key.VarCharValue == key).Value.VarCharValue ;
        }
    }
}
