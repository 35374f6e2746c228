/*
 * Command-line verbs that call the billing admin and tenant web APIs, then print what comes back
 * or save it to files. Each verb builds a fresh admin or tenant client from the ApiEndpoint,
 * Username and Password switches. It blocks on the async call through Result or Wait, then writes
 * JSON, plain lines or raw bytes. Export verbs save under the server-given file name with its
 * directory removed, so files land in the current directory. Most verbs catch errors and print
 * them in red; the setting-group and resource-summary verbs let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using SelbeLix.Common.CommandLineParser;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;

using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Billing.Common.Settings;
using System.IO;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.License;
using Microsoft.WindowsAzure.Server.Common;


namespace SelbeLix.Billing.Tool
{
    /// <summary>
    /// Inherits the CSV and table printing helpers and the Writer from CommandLineBase. The
    /// switches below are shared by every verb here and by derived command classes.
    /// </summary>
    public class BillingApiCommands : CommandLineBase
    {
        #region Properties

        /// <summary>
        /// Base address of the billing API. It is passed to new Uri, which throws if the value is
        /// missing or not a valid absolute URI, before any request is made.
        /// </summary>
        [CommandLineSwitch]
        public string ApiEndpoint { get; set; }

        /// <summary>
        /// Handed unchanged, with ApiEndpoint and Password, to each client constructor.
        /// </summary>
        [CommandLineSwitch]
        public string Username { get; set; }

        [CommandLineSwitch]
        public string Password { get; set; }

        #endregion

        [CommandLine(Group = "Billing Admin API Client")]
        public void GetSettingGroups()
        {
            var client = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);


            // Result blocks until the call completes. A failed call surfaces as an
            // AggregateException and, with no catch here, ends the verb.
            var result = client.GetSettingGroups().Result;

            foreach (var item in result)
            {
                // A group with a null name still prints, as an empty line.
                Console.WriteLine(item.Name ?? "");
            }
        }

        [CommandLine(Group = "Billing Admin API Client")]
        public void ExportAdminBillingHistory(int month, int year, string currencySymbol = "USD")
        {

            var client = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);
            try
            {
                // Admin daily-usage download for the given month, year and currency. This verb and
                // GetDetailedUsageCost pass the same arguments, except that the last two booleans
                // are swapped (true, false here).
                var result = client.DownloadDailyUsage(null, year, month, currencySymbol, true, false).Result;
                // Path.GetFileName keeps only the last segment of the server's name, e.g.
                // "exports/usage.csv" becomes "usage.csv". The bytes are therefore written
                // relative to the current directory, and WriteAllBytes overwrites any file of that
                // name.
                var fileName = Path.GetFileName(result.FileName);
                Writer.WriteLine($"Exporting to File: '{fileName}'. Start: {DateTime.Now}");

                File.WriteAllBytes(fileName, result.Data);

                Writer.WriteLine($"Export Completed. End: {DateTime.Now}");
            }
            catch (Exception ex)
            {
                // Any failure, from the request or from the file write, is shown in red with the
                // full exception text, and the colour is reset afterwards.
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("\nFailure getting records\n");
                Console.WriteLine($"\n{ex}\n");
                Console.ResetColor();
            }
        }


        [CommandLine(Group = "Billing Admin API Client")]
        public void GetDetailedUsageCost(int month, int year, string currencySymbol = "USD")
        {
            var start = new DateTime(year, month, 1);
            var end = start.GetDateTimeForLastDayInThisMonth();

            var client = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);
            try
            {
                // Same download as ExportAdminBillingHistory with the two trailing flags reversed
                // (false, true). The result is saved the same way.
                var result = client.DownloadDailyUsage(null, year, month, currencySymbol, false, true).Result;
                var fileName = Path.GetFileName(result.FileName);
                Writer.WriteLine($"Exporting to File: '{fileName}'. Start: {DateTime.Now}");

                File.WriteAllBytes(fileName, result.Data);

                Writer.WriteLine($"Export Completed. End: {DateTime.Now}");
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("\nFailure getting records\n");
                Console.WriteLine($"\n{ex}\n");
                Console.ResetColor();
            }
        }


        [CommandLine(Group = "Billing Tenant API Client")]
        public void GetResourceSummary(string subscriptionId, int month, int year, string userId)
        {
            DateTime start, end;
            string requestedSubscriptionId;
            bool isUserUsage;
            string currencySymbol;
            bool showOnlyForSubscriptions;
            SelbeLixBillingTenantClient caClient;

            // Fills in the fixed request values and the tenant client; see
            // GetResourceSummaryParams for the defaults used.
            GetResourceSummaryParams(subscriptionId, month, year, out start, out end, out requestedSubscriptionId, out isUserUsage, out currencySymbol, out showOnlyForSubscriptions, out caClient);

            // The same subscription id is passed both as the caller's subscription and as the
            // requested one.
            var summary = caClient.GetResourceSummary(
                subscriptionId,
                requestedSubscriptionId,
                start,
                end,
                isUserUsage,
                userId,
                currencySymbol,
                showOnlyForSubscriptions
             ).Result;


            // The whole summary is serialized with default Json.NET settings and printed on one
            // line.
            var json = JsonConvert.SerializeObject(summary);
            Console.WriteLine(json ?? "");
        }

        [CommandLine(Group = "Billing Tenant API Client")]
        public void DownloadResourceSummary(string subscriptionId, int month, int year, string userId)
        {
            DateTime start, end;
            string requestedSubscriptionId;
            bool isUserUsage;
            string currencySymbol;
            bool showOnlyForSubscriptions;
            SelbeLixBillingTenantClient caClient;

            GetResourceSummaryParams(subscriptionId, month, year, out start, out end, out requestedSubscriptionId, out isUserUsage, out currencySymbol, out showOnlyForSubscriptions, out caClient);

            // Same arguments as GetResourceSummary, but a CSV file comes back instead of an
            // object. There is no catch here, so a failed download or write ends the command with
            // the exception.
            var summary = caClient.DownloadResourceUsageAsCsv(
                subscriptionId,
                requestedSubscriptionId,
                start,
                end,
                isUserUsage,
                userId,
                currencySymbol,
                showOnlyForSubscriptions
            ).Result;


            var fileName = Path.GetFileName(summary.FileName);
            Writer.WriteLine($"Exporting to File: '{fileName}'. Start: {DateTime.Now}");

            File.WriteAllBytes(fileName, summary.Data);

            Writer.WriteLine($"Export Completed. End: {DateTime.Now}");
        }

        /// <summary>
        /// Derives the inputs shared by both resource-summary verbs. Month and year become the
        /// first day of that month, plus the end date given by GetDateTimeForLastDayInThisMonth;
        /// e.g. month 2, year 2024 starts at 1 Feb 2024. A month outside 1 to 12 makes the DateTime
        /// constructor throw ArgumentOutOfRangeException before any client is built.
        /// </summary>
        private void GetResourceSummaryParams(string subscriptionId, int month, int year, out DateTime start, out DateTime end, out string requestedSubscriptionId, out bool isUserUsage, out string currencySymbol, out bool showOnlyForSubscriptions, out SelbeLixBillingTenantClient caClient)
        {
            start = new DateTime(year, month, 1);
            end = start.GetDateTimeForLastDayInThisMonth();

            requestedSubscriptionId = subscriptionId;
            // Fixed to user usage, no currency symbol and no restriction to subscriptions. Neither
            // verb exposes these as arguments.
            isUserUsage = true;
            currencySymbol = null;
            showOnlyForSubscriptions = false;

            caClient = new SelbeLixBillingTenantClient(new Uri(ApiEndpoint), Username, Password);
        }

        [CommandLine(Group = "Billing Admin API Client")]
        public void GetBillingHistory(int month, int year, bool exportToJson)
        {
            var client = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);
            try
            {
                // Requests the admin billing history for one cycle, with IsIncludeAllSubscriptions
                // set to false.
                var summary = client.ListBillingHistoryForAdminAsync(new BillingCyclePeriodInput()
                {
                    Year = year,
                    Month = month,
                    IsIncludeAllSubscriptions = false
                }).Result;

                // Only the Subscriptions list is kept; the rest of the response is dropped before
                // printing or saving.
                var json = JsonConvert.SerializeObject(summary.Subscriptions); //List of Customer subscriptions

                // The inner try keeps a failed file write apart from a failed request, so each
                // gets its own message.
                if (exportToJson)
                {
                    try
                    {
                        // The name uses the numbers as given, without padding: month 3 and year
                        // 2024 give Usage_3_2024.json. It is joined to the current directory with
                        // a backslash, and an existing file is overwritten.
                        File.WriteAllText($"{Directory.GetCurrentDirectory()}\\Usage_{month}_{year}.json", json);
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine("\nUsage Cost has been exported to a json file.\n");
                        Console.ResetColor();
                    }
                    catch (Exception ex)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("\nFailure exporting json\n");
                        Console.WriteLine($"\n{ex}\n");
                        Console.ResetColor();
                    }
                }
                else
                {
                    Console.WriteLine(json ?? "");
                }
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("\nFailure getting records\n");
                Console.WriteLine($"\n{ex}\n");
                Console.ResetColor();
            }
        }




        [CommandLine(Group = "Billing Admin API Client")]
        public void GetSettingGroup(string groupName)
        {
            var client = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);

            // Prints the returned value through its ToString, or an empty line for null.
            var result = client.GetSettingsGroupEntity(groupName).Result;

            Console.WriteLine(result ?? "");
        }

        [CommandLine(Group = "Billing Admin API Client")]
        public void SaveSettingGroup(string groupName, string entity)
        {
            var client = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);

            // Wait blocks until the save completes. The entity argument is sent unchanged as the
            // group's JSON text, and "Saved" prints only if Wait returned without throwing.
            client.SaveSettingsGroup(new SettingsGroupIn()
            {
                GroupName = groupName,
                EntityJson = entity
            }).Wait();

            Console.WriteLine("Saved: " + groupName);
        }



        [CommandLine(Group = "Billing Tenant API Client")]
        public void GetEnabledFeatures(string subscriptionId, string tenantUserid)
        {
            var client = new SelbeLixBillingTenantClient(new Uri(ApiEndpoint), Username, Password);

            try
            {
                // The result is used at once, with no Result or Wait.
                var result = client.GetEnabledFeatures(subscriptionId, tenantUserid);

                Console.ForegroundColor = ConsoleColor.Yellow;
                // The product header is written in yellow, and the colour is reset before the
                // divider and the feature list.
                Console.WriteLine($"ProductId: " + result.ProductId + Environment.NewLine + "Name: " + result.ProductName + Environment.NewLine + "Edition: " +
                    result.ProductEdition + Environment.NewLine + "Version: " + result.LicensedVersion);
                Console.ResetColor();
                Console.WriteLine("---------------------------------------------------------------");

                foreach (ProductFeature i in result.EnabledFeatures)
                {
                    Console.WriteLine("\r\n\t Feature: " + i.Name);
                    // The null-conditional operators let a feature without a license print its
                    // line with blank license fields.
                    Console.WriteLine($"\t\t License: {i.License?.LicenseType} {i.License?.Expiration}");
                    // A feature with no quotas skips both the quota lines and the asterisk divider
                    // that follows them.
                    if (i.Quotas == null) continue;

                    foreach (FeatureQuota x in i.Quotas)
                    {
                        Console.WriteLine($"\t\t\t Quota: {x.Name} = {x.Value}");
                    }
                    Console.WriteLine("\t**************************************************");
                }
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("ERROR Talking to: '" + ApiEndpoint + "'");
                Console.WriteLine("ERROR Message: " + ex.Message + "\r\n");
                Console.WriteLine($"ERROR Full: {ex}");
                Console.ResetColor();
            }
        }

        [CommandLine(Group = "Billing Admin API Client")]
        public void UpdateDatabase()
        {
            var client = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);

            try
            {
                // IsSuccess picks the colour and message: green on full success, yellow otherwise.
                // Either way the colour is reset afterwards.
                var result = client.UpgradeRPDBAsync().Result;
                Console.WriteLine($"Database fully updated status: {result.IsSuccess}");
                if (result.IsSuccess)
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine("Database Updated Sucessfully");
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("Database not fully updated, run update database command manually.");
                }
                Console.ResetColor();
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Updating databse failed");
                Console.WriteLine("ERROR Talking to: '" + ApiEndpoint + "'");
                Console.WriteLine("ERROR Message: " + ex.Message + "\r\n");
                Console.WriteLine($"ERROR Full: {ex}");
                Console.ResetColor();
            }
        }

        [CommandLine(Group = "Billing Admin API Client")]
        public void ImportPricingProfile()
        {
            var client = new SelbeLixBillingAdminClient(new Uri(ApiEndpoint), Username, Password);

            try
            {
                // Prompts run in order: file choice, then the new profile name, then the file is
                // read. A file that does not exist makes ReadAllBytes throw into the catch below.
                string filePath = GetProfilePath();

                Console.WriteLine("Enter a new name for the Pricing Profile:");
                var newName = Console.ReadLine();

                var jsonContent = File.ReadAllBytes(filePath);

                // The file's raw bytes are sent with Id 0 and the name typed at the prompt.
                var importProfile = new PricingProfileImportIn()
                {
                    Id = 0,
                    JsonContent = jsonContent,
                    ProfileName = newName
                };

                var result = client.ImportPricingProfileAsync(importProfile).Result;
                // Success means the response text contains "Imported", matched case-sensitively.
                // Any other reply is reported as an incomplete import.
                if (result.Contains("Imported"))
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                    Console.WriteLine("Pricing Profile Imported Sucessfully");
                }
                else
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("Pricing Profile not fully imported, contact support.");
                }
                Console.ResetColor();
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Importing Pricing Profile failed");
                Console.WriteLine("ERROR Talking to: '" + ApiEndpoint + "'");
                Console.WriteLine("ERROR Message: " + ex.Message + "\r\n");
                Console.WriteLine($"ERROR Full: {ex}");
                Console.ResetColor();
            }
        }

        /// <summary>
        /// Lists the *.json files in the current directory by name only, reads a name from the
        /// console and builds the full path. The input is upper-cased and trimmed, and ".json" is
        /// always appended, so entering " prices " gives PRICES.json in the current directory.
        /// </summary>
        private string GetProfilePath()
        {
            var curDir = Directory.GetCurrentDirectory();
            var files = Directory.GetFiles(curDir, "*.json")
                                .Select(Path.GetFileName)
                                .ToArray();

            Console.WriteLine("\nAvailable Pricing Profiles (JSON):");
            files.ToList().ForEach(i => Console.WriteLine(i.ToString()));

            Console.WriteLine("\nEnter the file name: ");
            var filename = Console.ReadLine().ToUpperInvariant().Trim();
            var filePath = Path.Combine(curDir, filename + ".json");
            return filePath;
        }
    }
}
