/*
 * Reads raw usage records from a VConnect usage HTTP endpoint. The endpoint, user name and
 * password are command-line switches and must be set before the command runs, since the async
 * helper builds its HttpClient from them with basic authentication. The synchronous command blocks
 * on that helper and can save the records as JSON. It then prints each record's fields, properties
 * and resources to the console.
 */
using SelbeLix.Billing.Contracts;
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.Common;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace SelbeLix.Billing.Tool
{
    public class VConnectUsageApiCommands : CommandLineBase
    {

        [CommandLineSwitch]
        public string VConnectApiEndpoint { get; set; }

        [CommandLineSwitch]
        public string Username { get; set; }

        [CommandLineSwitch]
        public string Password { get; set; }

        [CommandLine(Group = "VConnect Usage API")]
        public void GetVConnectRawUsage(long lastId = 0, int batchSize = 10, bool exportToJson = false)
        {
            Log("VConnect Usage API => GetVConnectRawUsage", ConsoleColor.Blue);
            // The helper catches every exception and returns a new UsageRecordList instead. Wait
            // and Result here therefore do not surface HTTP or parsing failures; these appear only
            // in the helper's red log lines.
            var usageRecordListTask = GetVConnectRawUsageAsync(lastId, batchSize);
            usageRecordListTask.Wait();
            Log($"Usage records count: {usageRecordListTask.Result.Count}", ConsoleColor.Green);

            if (exportToJson)
            {
                try
                {
                    var json = JsonConvert.SerializeObject(usageRecordListTask.Result);
                    // Writes to a fixed file name in the current working directory and replaces
                    // any earlier export. A failure is logged, and printing of the records
                    // continues.
                    File.WriteAllText(Directory.GetCurrentDirectory() + "\\VConnect_Usage_Records.json", json);

                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine($"\nUsage records has been exported to a json file.\n");
                    Console.ResetColor();
                }
                catch(Exception ex)
                {
                    Log($"\nFailure exporting record to json file.\n", ConsoleColor.Red);
                    Console.WriteLine($"\nException: {ex}\n");
                    Console.ResetColor();
                }
            }

            foreach (var usage in usageRecordListTask.Result)
            {
                Console.WriteLine("Subscription Id: '" + usage.SubscriptionId + "'");
                Console.WriteLine($"Start Time: '{usage.StartTime}'");
                Console.WriteLine($"End Time: '{usage.EndTime}'");
                Console.WriteLine($"Created Time: '{usage.CreatedTime}'");
                Console.WriteLine("Source: '" + usage.UsageSourceString + "'");
                Console.WriteLine($"IsProcessed: '{usage.IsProcessed}'");
                Console.WriteLine("ResourceId: '" + usage.ResourceId + "'");

                Console.WriteLine("Properties: ");
                // Null Properties or Resources are skipped, so the heading is printed with nothing
                // under it.
                if (usage.Properties != null)
                {
                    foreach (var property in usage.Properties)
                    {
                        Console.WriteLine("\t " + property.Key + " = " + property.Value);
                    }
                }

                Console.WriteLine("Resources: ");
                if (usage.Resources != null)
                {
                    foreach (var resource in usage.Resources)
                    {
                        Console.WriteLine("\t " + resource.Key + " = " + resource.Value);
                    }
                }

                Log("--------------------------------------------------\\r\\n", ConsoleColor.Green);
            }
            Log("==================================================\\r\\n", ConsoleColor.DarkYellow);
        }

        async Task<UsageRecordList> GetVConnectRawUsageAsync(long lastId = 0, int batchSize = 10)
        {
            UsageRecordList usageRecordList;
            try
            {
                // new Uri throws on a null or malformed endpoint, and the catch below turns that
                // into a new UsageRecordList.
                var httpClient = new HttpClient { BaseAddress = new Uri(VConnectApiEndpoint) };
                httpClient.ConfigureBasicAuthentication(Username, Password);
                string fullPath = $"usage?batchSize={batchSize}&lastID={lastId}";

                // ResponseHeadersRead returns as soon as the headers arrive.
                // EnsureSuccessStatusCode throws on any non-2xx status before ReadAsAsync reads
                // the body.
                HttpResponseMessage response = await httpClient.GetAsync(fullPath, HttpCompletionOption.ResponseHeadersRead);
                response.EnsureSuccessStatusCode();
                usageRecordList = await response.Content.ReadAsAsync<UsageRecordList>();
            }
            catch (Exception ex)
            {
                Log("GetVConnectRawUsage Resulted in error.", ConsoleColor.Red);
                Log($"Exception: {ex}", ConsoleColor.White);
                usageRecordList = new UsageRecordList();
            }
            return usageRecordList;
        }
    }
}
