/*
 * Provides console commands that read and write custom usage records through the billing admin
 * API. One command lists stored records in a time range. One posts a single meter reading built
 * from its arguments. One uploads a CSV file, parsing each line into a UsageRecord and posting it
 * before reading the next. Each command builds its own admin client from the inherited
 * ApiEndpoint, Username and Password and blocks on the asynchronous call, and two regex helpers
 * split a line into fields while keeping quoted fields whole.
 */
using SelbeLix.Billing;
using SelbeLix.Billing.Contracts;
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.ApiClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace SelbeLix.Billing.Tool
{
    public class BillingApiUsageCollectionCommands: BillingApiCommands
    {
        [CommandLine(Group = "Admin Custom Usage Collector")]
        public void GetCustomUsageRecords(string provider, string service, string startTime, string endTime)
        {
            SelbeLixBillingAdminClient selbeLixBillingAdminClient = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);
            // DateTime.Parse uses the current culture and throws on text it cannot read; with no
            // catch, a bad time stops the command before the API call.
            DateTime start = DateTime.Parse(startTime);
            DateTime end = DateTime.Parse(endTime);

            var usageRecords =  selbeLixBillingAdminClient.GetCustomUsageRecords(provider, service, start, end).Result;
            foreach(var usageRecord in usageRecords)
            {
                Console.WriteLine("Subscription Id: '" + usageRecord.SubscriptionId + "'");
                Console.WriteLine(string.Format("Start Time: '{0}'", usageRecord.StartTime));
                Console.WriteLine(string.Format("End Time: '{0}'", usageRecord.EndTime));
                Console.WriteLine(string.Format("Created Time: '{0}'", usageRecord.CreatedTime));
                Console.WriteLine("Source: '" + usageRecord.UsageSourceString + "'");
                Console.WriteLine(string.Format("IsProcessed: '{0}'", usageRecord.IsProcessed));
                Console.WriteLine("ResourceId: '" + usageRecord.ResourceId + "'");
                
                Console.WriteLine("Properties: ");
                // Properties and Resources may be null; their headings are still printed, with
                // nothing listed under them.
                if(usageRecord.Properties != null)
                {
                    foreach(var property in usageRecord.Properties)
                    {
                        Console.WriteLine("\t "+ property.Key + " = " + property.Value);
                    }
                }

                Console.WriteLine("Resources: ");
                if (usageRecord.Resources != null)
                {
                    foreach (var resource in usageRecord.Resources)
                    {
                        Console.WriteLine("\t " + resource.Key + " = " + resource.Value);
                    }
                }

                Console.WriteLine("--------------------------------------------------\r\n");
            }
        }

        [CommandLine(Group = "Admin Custom Usage Collector")]
        public void CollectSimpleUsage(string subscriptionId, string provider, string service, string startTime,
            string endTime, string resourceName, string meterName, decimal meterValue, string resourceId = null)
        {
            SelbeLixBillingAdminClient selbeLixBillingAdminClient = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);
            DateTime start = DateTime.Parse(startTime);
            DateTime end = DateTime.Parse(endTime);

            // Wait blocks until the post finishes and rethrows any failure as an
            // AggregateException; resourceId stays null unless it is given.
            selbeLixBillingAdminClient.CollectSimpleUsage(subscriptionId: subscriptionId, provider:provider, service:service, startTime:start, endTime:end, 
                resourceName:resourceName, meterName:meterName, meterValue: meterValue, resourceId: resourceId).Wait();
        }

        [CommandLine(Group = "Admin Custom Usage Collector")]
        public void UploadUsageFromCsvFile(string fileName, bool isContainsHeaderRow = true)
        {
            SelbeLixBillingAdminClient selbeLixBillingAdminClient = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);
            // A missing file is reported and the command returns without posting anything.
            if (!File.Exists(fileName))
            {
                Console.WriteLine("File '" + fileName + "' Not Found");
                return;
            }

            // Each line that ReadLine returns is handled as one CSV row.
            using (StreamReader streamReader = new StreamReader(fileName))
            {
                int rowCount = 0;
                while(!streamReader.EndOfStream)
                {
                    string rawCsvLine = streamReader.ReadLine();

                    List<string> rowColumns = SplitCSV(rawCsvLine).ToList();
                    Console.WriteLine("\r\n---------------------------------------------------------------------------------------\r\n");
                    // The post-increment compares the old count, so only the first line (count 0)
                    // is a header, and only when isContainsHeaderRow is true; its column names are
                    // echoed and the line is skipped. When the flag is false, line one is parsed
                    // as data.
                    if ((rowCount++) == 0 && isContainsHeaderRow)
                    {
                        foreach(var key in rowColumns)
                        {
                            Console.Write("\t\t" + key);
                        }
                        continue;
                    }

                    // At least 16 fields are needed because the event id is read from index 15, so
                    // a 15-field row is reported and skipped. Of the fields, only indices 0 to 8
                    // and 15 are read.
                    if (rowColumns.Count < (16))
                    {
                        Console.WriteLine(string.Format("!! ERROR !!: Invalid Record, required number of columns not present. Found Columns Count: {0}", rowColumns.Count));
                        Console.WriteLine("!! ERROR !!: Required Columns: SubscriptionId,ExternalRecordId,ProviderName,ServiceType,ResourceId,PropertiesJson,ResourcesJson,StartTime,EndTime,CreatedTime,ProcessedTime,IsProcessed,RowVersion,Id,UsageSource,EventId");
                        continue;
                    }

                    Dictionary<string, string> properties = new Dictionary<string, string>();
                    // A blank Properties field leaves an empty dictionary rather than null.
                    if(!string.IsNullOrWhiteSpace(rowColumns[5]))
                    {
                        try
                        {
                            // SplitCSV keeps the surrounding quotes and the CSV quote doubling, so
                            // the field is unwrapped first: "{""A"":""1""}" becomes {"A":"1"}
                            // before it is deserialised.
                            properties = JsonConvert.DeserializeObject<Dictionary<string, string>>(rowColumns[5]?.Trim('"').Replace("\"\"", "\""));
                        }
                        catch(Exception ex)
                        {
                            // Invalid JSON skips only this row; the message shows the
                            // doubled-quote form the field must use.
                            string sampleJson = "{\"\"CustomerTenantId\"\":\"\"42ad808b-d80f-482f-8daf-af933d14aa46\"\",\"\"CspSubscriptionId\"\":\"\"51BE41CC-9835-4E61-9AA8-EF91BD5703D4\"\"}";
                            Console.WriteLine("!! ERROR !!: Invalid Properties. "+ ex.Message);
                            Console.WriteLine("!! ERROR !!: Make sure to escape Properties Json key and values with double quotes. Example: "+ sampleJson);
                            continue;
                        }
                    }

                    Dictionary<string, string> resources = new Dictionary<string, string>();
                    // Resources follow the same unwrapping and skip-on-error rules as Properties.
                    if(!string.IsNullOrWhiteSpace(rowColumns[6]))
                    {
                        try
                        {
                            resources = JsonConvert.DeserializeObject<Dictionary<string, string>>(rowColumns[6]?.Trim('"').Replace("\"\"", "\""));
                        }
                        catch (Exception ex)
                        {
                            string sampleJson = "{\"\"Resource1\"\":\"\"value1\"\"}";
                            Console.WriteLine("!! ERROR !!: Invalid Resources. " + ex.Message);
                            Console.WriteLine("!! ERROR !!: Make sure to escape Properties Json key and values with double quotes. Example: " + sampleJson);
                            continue;
                        }
                    }
                    
                    // TryParse results are not checked: an unreadable start or end time becomes
                    // DateTime.MinValue, an unreadable event id becomes 0, and the row is still
                    // posted.
                    DateTime.TryParse(rowColumns[7], out DateTime startTime);
                    DateTime.TryParse(rowColumns[8], out DateTime endTime);
                    int.TryParse(rowColumns[15], out int eventId);

                    UsageRecord record = new UsageRecord
                    {
                        SubscriptionId = rowColumns[0],
                        ExternalRecordId = rowColumns[1],
                        ProviderName = rowColumns[2],
                        ServiceType = rowColumns[3],
                        ResourceId = rowColumns[4],
                        Resources = resources,
                        Properties = properties,
                        StartTime = startTime,
                        EndTime = endTime,
                        EventId = eventId
                    };

                    string propertiesJson = JsonConvert.SerializeObject(record.Properties);
                    string resourcesJson = JsonConvert.SerializeObject(record.Resources);
                    // The parsed record is echoed before it is posted, with its dictionaries shown
                    // as JSON.
                    Console.WriteLine(string.Format("\t\t{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}", record.SubscriptionId, record.ExternalRecordId, record.ProviderName, 
                        record.ServiceType, record.ResourceId, propertiesJson, resourcesJson, record.StartTime, record.EndTime, record.EventId));
                    // Records are posted one at a time; a failed post throws out of the loop, so
                    // later rows are not uploaded.
                    selbeLixBillingAdminClient.CollectUsageRecord(record).Wait();
                }


            }

        }


        /// <summary>
        /// Each match begins at the line start or at a comma, then takes either a double-quoted
        /// field, which may contain doubled quotes, or a run of non-comma characters. TrimStart
        /// drops the leading comma, and quoted fields keep their quotes. For example, a,"x,y",
        /// yields a, "x,y" and an empty last field, and an empty line yields one empty field.
        /// </summary>
        public static IEnumerable<string> SplitCSV(string input)
        { 
            Regex csvSplit = new Regex("(?:^|,)(\"(?:[^\"]+|\"\")*\"|[^,]*)", RegexOptions.Compiled);

            foreach (Match match in csvSplit.Matches(input))
            {
                yield return match.Value.TrimStart(',');
            }
        }

        /// <summary>
        /// Works like SplitCSV with colons as separators: a:"b:c" yields a and "b:c".
        /// </summary>
        public static IEnumerable<string> SplitCollon(string input)
        { 
            Regex csvSplit = new Regex("(?:^|:)(\"(?:[^\"]+|\"\")*\"|[^:]*)", RegexOptions.Compiled);

            foreach (Match match in csvSplit.Matches(input))
            {
                yield return match.Value.TrimStart(':');
            }
        }
    }
}
