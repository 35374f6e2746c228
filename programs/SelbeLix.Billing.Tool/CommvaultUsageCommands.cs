/*
 * Command-line action that pages through a Commvault appliance's backup jobs, turns each job
 * summary into a raw usage record and writes them all to a CSV file. GetCommvaultUsageData drives
 * the loop and stores the user name in _adminSubscriptionId before any mapping, because
 * MapToUsageRecordData reads that field for every record. Reading stops at the first failed read,
 * at an empty page, or once the offset reaches the reported total, and whatever was read by then
 * is still written by WriteToCsv.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;

namespace SelbeLix.Billing.Tool
{
    /// <summary>
    /// Class to get Commvault usage commands: pages through the backup jobs of a Commvault
    /// appliance, maps each job to a RawUsageRecordsOut and writes them all to RawUsageRecords.csv.
    /// </summary>
    public class CommvaultUsageCommands : CommandLineBase
    {
        /// <summary>
        /// The user name is stamped on every record as its subscription id.
        /// </summary>
        private string _adminSubscriptionId;

        [CommandLine(Group = "Commvault Usage Data")]
        public void GetCommvaultUsageData(
            string commvaultUrl = "http://127.0.0.1/webconsole/api",
            string userName = "<commvault-user>",
            string password = "<commvault-password>",
            string takeBatchSize = "100")
        {
            // This must be set before the loop, because every record mapped below takes this value
            // as its subscription id.
            this._adminSubscriptionId = userName;
            var usageRecordsTransformed = new List<RawUsageRecordsOut>();
            var helper = new CommvaultHelper(commvaultUrl, userName, password);
            int batchSize = takeBatchSize.TryParseInt(0);
            int offset = 0;
            int totalUsageRecordCount = 0;

            Console.WriteLine("Reading Records");

            while (true)
            {
                CommvaultListBackupJobResponse jobs = null;
                try
                {
                    // .Result blocks until the page arrives, and a failure surfaces as an
                    // exception caught below; that ends the reading, not the whole command.
                    jobs = helper.GetAllBackupJobsByLimitAndOffsetAsync(offset.ToString(), batchSize.ToString()).Result;
                }
                catch (Exception exception)
                {
                    ConsoleWrite.Error(string.Format("Error reading usage data \n {0}", exception));
                }

                // A failed or empty read ends the loop; records read up to that point are still
                // exported.
                if (jobs?.Jobs == null || jobs.Jobs.Count == 0) break;

                // Jobs without a JobSummary produce no record but are still counted and still
                // advance the offset, so the Actual and Transformed counts printed later can
                // differ.
                usageRecordsTransformed.AddRange(jobs.Jobs.Where(j => j.JobSummary != null).Select(j => MapToUsageRecordData(j.JobSummary)));
                totalUsageRecordCount += jobs.Jobs.Count;
                // The offset moves by the number of jobs actually returned, not by batchSize. With
                // 250 jobs and a batch of 100, reads start at 0, 100 and 200; after the third read
                // the offset is 250 and the loop stops.
                offset += jobs.Jobs.Count;
                ConsoleWrite.Success("CommvaultUsageProcessor - " + offset + " of " + jobs.TotalJobs + " jobs read for Commvault user " + userName);

                if (offset >= jobs.TotalJobs) break;
            }

            if (!usageRecordsTransformed.IsNullOrEmpty())
            {
                Console.WriteLine(string.Format("\nActual Usage Records: {0}\n", totalUsageRecordCount));
                Console.WriteLine(string.Format("\nTransformed Usage Records: {0}\n", usageRecordsTransformed.Count));
                try
                {
                    WriteToCsv(usageRecordsTransformed);
                }
                catch (Exception exception)
                {
                    ConsoleWrite.Error(string.Format("Error in writing usage data \n {0}", exception));
                }
            }

            // This reports the number of jobs read, skipped ones included, and is printed even
            // when nothing was read or the CSV write failed.
            ConsoleWrite.Success(string.Format("CommvaultUsageProcessor: Run completed.  {0} records written for Commvault user {1}", totalUsageRecordCount, this._adminSubscriptionId));
        }

        private static void WriteToCsv(List<RawUsageRecordsOut> usageRecordsTransformed)
        {
            var toExclude = new List<string> { "Properties", "Resources" };
            // The two dictionary properties are left out; the remaining public instance properties
            // are sorted by name so the column order is fixed.
            var properties = typeof(RawUsageRecordsOut).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(property => !toExclude.Contains(property.Name)).OrderBy(p => p.Name);

            // The file is written to the current working directory and replaces any earlier file
            // of that name.
            using (var file = new StreamWriter(@"RawUsageRecords.csv"))
            {
                file.WriteLine(String.Join(", ", properties.Select(p => p.Name)));
                foreach (var usageRecord in usageRecordsTransformed)
                {
                    // Values are joined with ", " and never quoted, so a value must contain no
                    // comma to stay in its column; null values print as empty.
                    file.WriteLine(String.Join(", ", properties.Select(p => p.GetValue(usageRecord, null))));
                }
            }
        }

        private RawUsageRecordsOut MapToUsageRecordData(JobSummary job)
        {
            return new RawUsageRecordsOut
            {
                SubscriptionId = this._adminSubscriptionId,
                ProviderName = "selbelix-Commvault",
                ServiceType = "CommvaultUsage",
                Properties = new Dictionary<string, string>
                {
                    { "JobId", job.JobId.ToString() },
                    { "Status", job.Status },
                    { "BackupLevelName", job.BackupLevelName },
                    { "SubClientName", job.SubClientName },
                    { "ClientId", job.SubClient?.ClientId.ToString() },
                    { "SubClientId", job.SubClient?.SubClientId.ToString() }
                },
                Resources = new Dictionary<string, string> { { "SizeOfMediaOnDisk", job.SizeOfMediaOnDisk.ToString() } },
                // Commvault gives times in seconds since 1970 (UTC).
                StartTime = DateTimeOffset.FromUnixTimeSeconds(job.JobStartTime).UtcDateTime,
                EndTime = DateTimeOffset.FromUnixTimeSeconds(job.LastUpdateTime).UtcDateTime,
                UsageSourceString = UsageSourceEnum.CommvaultUsage.ToString()
            };
        }
    }
}
