/*
 * Pulls Azure Stack usage aggregates through AzureStackUsageReader in batches, turns each
 * aggregate into a RawUsageRecordsOut row, and writes all rows to RawUsageRecords.csv.
 * GetAzureStackUsageData packs its arguments into the reader's configuration dictionary, then
 * calls ReadAndPersist repeatedly, passing each batch's LastId into the next read, until the
 * reader sets IsSuspendProcessing or returns null Data. ReadAndPersist hands each non-empty batch
 * to MapToUsageRecords, whose per-record mapper builds a flat string dictionary of record fields
 * plus AdditionalInfo_ and Tag_ entries, and a one-entry meter-to-quantity dictionary. All rows
 * accumulate in one list owned by the command method, and the CSV is written only after reading
 * stops.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.AzureStack;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelbeLix.Billing.Tool
{
    /// <summary>
    /// Exposes one command-line entry point; every other member is a static helper that keeps no
    /// state between calls.
    /// </summary>
    public class AzureStackUsageCommands : CommandLineBase
    {
        /// <summary> 
        /// Read Azure Stack Usage Data
        /// </summary>
        [CommandLine(Group = "Get Azure Stack Usage Data")]
        public void GetAzureStackUsageData(
            string adminSubscriptionId = "<admin-subscription-id>",
            string tenantId = "<azure-tenant-id>",
            string applicaionId = "<aad-application-id>",
            string certificateThumbprint = "<certificate-thumbprint>",
            string adminArmEndpoint = "https://adminmanagement.local.azurestack.example",
            string tokenRequestResourceUrl = "https://adminmanagement.stackdomain.example/<token-audience-id>",
            string authorityEndpointUrl = "https://login.windows.net/",
            string usageRequestType = "SubscriberUsageAggregates",
            string isAdfs = "false",
            string numberOfDaysOfUsage = "1",
            string numberOfHoursOfNoUsage = "24",
            string takeBatchSize = "1000"
            )
        {
            // Initialize Azure Stack Usage Reader
            List<RawUsageRecordsOut> usageRecordsTransformed = new List<RawUsageRecordsOut>();
            var azureStackUsageReader = new AzureStackUsageReader();
            // Keys are the configuration names handed to the reader's Initialize; takeBatchSize is
            // not among them and goes to each Read call instead.
            var configPropertiesData = new Dictionary<string, string>()
            {
                {"SubscriptionId", adminSubscriptionId},
                {"TenantId", tenantId},
                {"ApplicationId", applicaionId},
                {"CertificateThumbprint", certificateThumbprint},
                {"AzureStackAdminArmEndpointUrl", adminArmEndpoint},
                {"AzureStackTokenRequestResourceUrl", tokenRequestResourceUrl},
                {"AzureStackAuthorityEndpointUrl", authorityEndpointUrl},
                {"AzureStackUsageRequestType", usageRequestType},
                {"IsAdfs", isAdfs},
                {"NumberOfDaysOfUsage", numberOfDaysOfUsage},
                {"NumberOfHoursOfNoUsage", numberOfHoursOfNoUsage}
            };
            // Runs before the read loop so the reader is configured when Read is first called.
            azureStackUsageReader.Initialize(configPropertiesData);

            int readBatchSize = takeBatchSize.TryParseInt(0);
            // Null on the first pass; afterwards it holds the previous batch's LastId so each Read
            // continues where the last one stopped.
            string lastUsageIdData = null;
            // read and store the usage till you have more data to read from last data id
            var rawUsageRecords = new SourceDataCollection<UsageAggregate>();
            int actualUsageRecordsInFeed = 0;
            Console.WriteLine("Reading Records");
            // The loop ends on either of two signals: a batch with null Data, or the reader's
            // IsSuspendProcessing flag. A batch whose Data is empty but not null adds zero to the
            // count and still advances LastId, and the loop carries on unless IsSuspendProcessing
            // is set.
            do
            {
                rawUsageRecords = ReadAndPersist(azureStackUsageReader, lastUsageIdData, readBatchSize,
                    usageRecordsTransformed, tenantId, adminSubscriptionId);
                if (rawUsageRecords.Data == null)
                {
                    break;
                }
                // MapToUsageRecords yields one row per aggregate, so this raw total normally
                // equals the transformed count printed below; it is also the figure the final
                // message reports as records written.
                actualUsageRecordsInFeed += rawUsageRecords.Data.Count;
                lastUsageIdData = rawUsageRecords.LastId;
            } while (!rawUsageRecords.IsSuspendProcessing);

            // write in csv
            if (!usageRecordsTransformed.IsNullOrEmpty())
            {
                // Reached only when at least one row was mapped, so a run with no data leaves any
                // existing RawUsageRecords.csv untouched.
                Console.WriteLine($"\nActual Usage Records: {actualUsageRecordsInFeed}\n");
                Console.WriteLine($"\nTransformed Usage Records: {usageRecordsTransformed.Count}\n");
                // A CSV write failure is printed in red and swallowed, so the completion message
                // below still prints.
                try
                {
                    WriteToCsv(usageRecordsTransformed);
                }
                catch (Exception ex)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine($"Error in writing usage data \n {ex}");
                    Console.ResetColor();
                }
            }
            Console.ForegroundColor = ConsoleColor.Green;
            var message = $"AzureStackUsageProcessor: Run completed.  {actualUsageRecordsInFeed} records written for Tenant id {tenantId}, " +
                          "Admin Subscription id " + adminSubscriptionId + ", AzureStackUsageRequestType: " + usageRequestType;
            Console.WriteLine(message);
            Console.ResetColor();
        }

        /// <summary>
        /// Columns are the public properties of RawUsageRecordsOut other than the two dictionaries,
        /// sorted by name: EndTime, PropertiesJson, ProviderName, ResourcesJson, ServiceType,
        /// StartTime, SubscriptionId, UsageSourceString. The dictionaries appear only through their
        /// JSON-string counterparts, whose getters turn commas into semicolons so each stays within
        /// one column. Values are joined with a comma and a space, without quoting.
        /// </summary>
        static void WriteToCsv(List<RawUsageRecordsOut> usageRecordsTransformed)
        {
            var type = typeof(RawUsageRecordsOut);
            var toExclude = new List<string>();
            toExclude.Add("Properties");
            toExclude.Add("Resources");
            var properties = type.GetProperties().Where(property => !toExclude.Contains(property.Name))
                .OrderBy(p => p.Name); //Change this to change how the columns spit out

            // Opens the file in the current working directory and overwrites it, so each run
            // replaces the previous output.
            using (var writer = new System.IO.StreamWriter("RawUsageRecords.csv"))
            {
                writer.WriteLine(String.Join(", ", properties.Select(p => p.Name)));
                foreach (var usageRecord in usageRecordsTransformed)
                {
                    // GetValue invokes the getters, so PropertiesJson and ResourcesJson are
                    // serialized here once per row; DateTime values are turned into text by
                    // ToString with the current culture's default format.
                    writer.WriteLine(String.Join(", ", properties.Select(p => p.GetValue(usageRecord, null))));
                }
            }
        }

        /// <summary>
        /// Reads one batch starting after lastUsageIdData, appends its mapped rows to the caller's
        /// list, and returns the raw batch so the caller can take its count, LastId and
        /// IsSuspendProcessing. Nothing leaves memory here; the list is written out only by the
        /// caller.
        /// </summary>
        private static SourceDataCollection<UsageAggregate> ReadAndPersist(AzureStackUsageReader reader, string lastUsageIdData, int readBatchSize,
            List<RawUsageRecordsOut> usageRecordsTransformed, string tenantId, string adminSubscriptionId)
        {
            var rawUsageRecords = new SourceDataCollection<UsageAggregate>();
            // If Read throws, the error is printed and the default-constructed collection is
            // returned in its place, so the caller's loop acts on whatever Data and
            // IsSuspendProcessing that collection holds.
            try
            {
                rawUsageRecords = reader.Read(lastUsageIdData, readBatchSize);
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine($"Error reading usage data \n {ex}");
                Console.ResetColor();
            }
            // Batches with null or empty Data skip mapping and the log line but are still returned
            // so the loop can inspect their flags.
            if (rawUsageRecords.Data == null || rawUsageRecords.Data.Count == 0)
                return rawUsageRecords;

            //Transform
            usageRecordsTransformed.AddRange(MapToUsageRecords(rawUsageRecords.Data));

            Console.ForegroundColor = ConsoleColor.Green;
            var message = "AzureStackUsageProcessor - " + rawUsageRecords.LastId + " saved for tenant id " + tenantId + " and Admin Subscription id " +
                          adminSubscriptionId;
            Console.WriteLine(message);
            Console.ResetColor();

            return rawUsageRecords;
        }
        /// <summary>
        /// Produces exactly one row per aggregate, in the input's order.
        /// </summary>
        private static List<RawUsageRecordsOut> MapToUsageRecords(ICollection<UsageAggregate> stackUsageRecords)
        {
            List<RawUsageRecordsOut> usageRecords = new List<RawUsageRecordsOut>();
            usageRecords.AddRange(stackUsageRecords.Select(MapToUsageRecordData));
            return usageRecords;
        }

        /// <summary>
        /// SubscriptionId comes from the record itself, not the admin subscription. ServiceType
        /// stays "SelbeLix.AzureStack" when the split resource URI has fewer than six segments; otherwise it is
        /// the sixth segment. Only this mapper sets UsageSourceString, so public-cloud rows leave
        /// that column empty.
        /// </summary>
        private static RawUsageRecordsOut MapToUsageRecordData(UsageAggregate azureStackRecord)
        {
            // Properties is built first because ResourceUri is read from it below; that value
            // comes from the instance data, not the record's top level.
            IDictionary<string, string> azureStackRecordProperties = GetAzureStackUsageRecordProperties(azureStackRecord);
            Dictionary<string, string> azureStackRecordResources = GetAzureStackUsageRecordResources(azureStackRecord);
            // Parse honors the offset in the text and UtcDateTime converts to UTC, so a time
            // marked +02:00 comes out two hours earlier; a null time makes Parse throw and the
            // exception leaves the mapping.
            DateTime startTime = DateTimeOffset.Parse(azureStackRecord.properties?.usageStartTime).UtcDateTime;
            DateTime endTime = DateTimeOffset.Parse(azureStackRecord.properties?.usageEndTime).UtcDateTime;
            string resourceUri = azureStackRecordProperties["ResourceUri"];
            List<string> resourceUriArr = resourceUri.SplitX('/');
            string subscriptionId = azureStackRecord.properties.subscriptionId;
            string serviceType = "SelbeLix.AzureStack";
            if (!resourceUriArr.IsNullOrEmpty() && resourceUriArr.Count > 5)
            {
                serviceType = resourceUriArr[5];
            }
            var usageRecord = new RawUsageRecordsOut
            {
                SubscriptionId = subscriptionId,
                ProviderName = "Microsoft.AzureStack",
                ServiceType = serviceType,
                Properties = azureStackRecordProperties,
                Resources = azureStackRecordResources,
                StartTime = startTime,
                EndTime = endTime,
                UsageSourceString = "AzureStack"
            };
            return usageRecord;
        }
        /// <summary>
        /// Returns a single entry keyed by the upper-cased meter id with the quantity as an
        /// invariant-culture string, so quantity 2.5 becomes "2.5" even where the local decimal
        /// separator is a comma. A null record yields null, which ResourcesJson then reports as
        /// null.
        /// </summary>
        private static Dictionary<string, string> GetAzureStackUsageRecordResources(UsageAggregate stackUsageRecord)
        {
            if (stackUsageRecord == null)
                return null;

            string resourceKey = stackUsageRecord.properties?.meterId.ToUpper();
            string resourceValue = stackUsageRecord.properties?.quantity.ToString(CultureInfo.InvariantCulture);
            var resource = new Dictionary<string, string>
            {
                {
                    resourceKey,
                    resourceValue
                }
            };
            return resource;
        }

        /// <summary>
        /// Builds the flat property map: fixed keys for record and meter fields, then
        /// AdditionalInfo_ entries parsed from additional info and Tag_ entries from tags. Meter
        /// name and unit fall back to the AzureStackMeterInfo entry for the meter id when the
        /// record lacks them, while MeterCategory always comes from that entry's ResourceProvider.
        /// </summary>
        private static IDictionary<string, string> GetAzureStackUsageRecordProperties(UsageAggregate stackUsageRecord)
        {
            if (stackUsageRecord == null)
                return null;
            var properties = stackUsageRecord.properties;
            MicrosoftResourcesDataType msResourcesInstanceData = null;
            // Any exception while reading InstanceData is swallowed and leaves the instance data
            // null, so ResourceUri, Location, OrderNumber and PartNumber become null and tags and
            // additional info become empty strings.
            try
            {
                msResourcesInstanceData = properties?.InstanceData?.MicrosoftResources;
            }
            catch (Exception) { }

            // Tags and info fields are kept as JSON strings; an absent value becomes an empty
            // string, not null, so the IsNullOrEmpty checks below skip expansion.
            string tags = msResourcesInstanceData?.tags != null
                ? JsonConvert.SerializeObject(msResourcesInstanceData?.tags)
                : String.Empty;
            string infoFields = properties?.infoFields != null
                ? JsonConvert.SerializeObject(properties?.infoFields)
                : String.Empty;
            string additionalInfo = GetAdditionalInfo(msResourcesInstanceData);

            var meterName = properties?.meterName ?? (AzureStackMeterInfo.Get(properties?.meterId)).MeterName;
            var meterUnit = properties?.unit ?? (AzureStackMeterInfo.Get(properties?.meterId)).Unit;
            var meterCategory = (AzureStackMeterInfo.Get(properties?.meterId)).ResourceProvider;

            var recordProperties = new Dictionary<string, string>
            {
                {"Id", stackUsageRecord.id},
                {"Name", stackUsageRecord.name},
                {"Type", stackUsageRecord.type},
                {"SubscriptionId", properties?.subscriptionId},
                {"UsageStartTime", properties?.usageStartTime},
                {"UsageEndTime", properties?.usageEndTime},
                {"ResourceUri", msResourcesInstanceData?.resourceUri},
                {"Location", msResourcesInstanceData?.location},
                {"Tags", tags},
                {"InfoFields", infoFields },
                {"AdditionalInfo", additionalInfo},
                {"OrderNumber", msResourcesInstanceData?.orderNumber},
                {"PartNumber", msResourcesInstanceData?.partNumber},
                {"Quantity", properties?.quantity.ToString(CultureInfo.InvariantCulture)},
                {"MeterId", properties?.meterId},
                {"MeterName", meterName},
                {"MeterCategory", meterCategory},
                {"MeterSubCategory", properties?.meterSubCategory},
                {"MeterRegion", properties?.meterRegion },
                {"Unit", meterUnit}
            };
            // Expansion runs after the fixed keys exist; the prefixes keep extra keys from
            // colliding with them, and among extra keys the first occurrence wins because of the
            // ContainsKey checks.
            if (!additionalInfo.IsNullOrEmpty())
                UpdateAdditionalProperties(additionalInfo, recordProperties);
            if (!tags.IsNullOrEmpty())
                AddTagsAsAdditionalProperties(msResourcesInstanceData.tags, recordProperties);
            return recordProperties;
        }

        /// <summary>
        /// A string token yields its raw text without JSON quotes, any other token is serialized to
        /// JSON, and a missing or JSON-null token yields an empty string; an object token {"a":1}
        /// gives the text {"a":1}.
        /// </summary>
        private static string GetAdditionalInfo(MicrosoftResourcesDataType msResourcesInstanceData)
        {
            JToken additionalInfoField = msResourcesInstanceData?.additionalInfo;
            if (additionalInfoField == null || additionalInfoField.Type == JTokenType.Null)
                return String.Empty;
            string additionalInfo = additionalInfoField.Type == JTokenType.String
                ? additionalInfoField.ToString()
                : JsonConvert.SerializeObject(additionalInfoField);
            return additionalInfo;
        }

        /// <summary>
        /// Flattens additional info by text edits, not JSON parsing: braces and double quotes are
        /// removed, the rest is split on commas into pairs and each pair on colons. For
        /// {"size":"small","os":"linux"} this adds AdditionalInfo_size = small and
        /// AdditionalInfo_os = linux. Pieces with fewer than two parts are skipped, only the first
        /// two parts are used, and a key already present keeps its earlier value.
        /// </summary>
        private static void UpdateAdditionalProperties(string additionalInfo, Dictionary<string, string> properties)
        {
            // remove brackers and quotes
            additionalInfo = additionalInfo.Replace("{", String.Empty).Replace("}", String.Empty);
            additionalInfo = additionalInfo.Replace("\"", String.Empty); ;

            if (!additionalInfo.IsNullOrEmpty())
            {
                var keyValues = additionalInfo.SplitX(',');
                foreach (var keyVal in keyValues)
                {
                    var data = keyVal.SplitX(':');
                    if (data.IsNullOrEmpty() || data.Count < 2)
                        continue;

                    var key = $"AdditionalInfo_{data[0]}";

                    // Update properties dictionary for this usage record
                    if (!properties.ContainsKey(key))
                    {
                        try
                        {
                            properties.Add(key, data[1]);
                        }
                        catch (Exception ex)
                        {
                            Console.ForegroundColor = ConsoleColor.Red;
                            Console.WriteLine("Exception updating detailed additional information: \n" + ex);
                            Console.ResetColor();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each tag becomes an entry under "Tag_" plus its key in original case, so tag env=prod
        /// gives Tag_env = prod; a key already present is left unchanged.
        /// </summary>
        private static void AddTagsAsAdditionalProperties(Dictionary<string, string> tags, Dictionary<string, string> properties)
        {
            // Adding individual tags as additional properties
            foreach (KeyValuePair<string, string> tag in tags)
            {
                var tagKey = "Tag_" + tag.Key;
                if (!properties.ContainsKey(tagKey))
                {
                    try
                    {
                        properties.Add(tagKey, tag.Value);
                    }
                    catch (Exception ex)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine("Exception adding tags in properties json: \n" + ex);
                        Console.ResetColor();
                    }
                }
            }
        }
    }
}
