/*
 * Reads Azure usage aggregates in batches through AzureUsageReader, maps each to a
 * RawUsageRecordsOut row and writes the rows to RawUsageRecords.csv, using the same batch loop as
 * the Azure Stack command. GetAzureUsageData stores the admin subscription id in an instance field
 * before reading, and the instance mapper uses it as the default billing subscription for every
 * row. A read failure is rethrown out of ReadAndPersist, which ends the command before any CSV is
 * written. Additional info stays one JSON string per row, and tags are added under lower-cased
 * tag_ keys that the mapper checks for a billing-subscription override.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.Azure;
using Newtonsoft.Json;

namespace SelbeLix.Billing.Tool
{
    /// <summary>
    /// The helpers are instance methods because the mapper reads _adminSubscriptionId.
    /// </summary>
    public class AzureUsageCommands : CommandLineBase
    {
        /// <summary>
        /// Set at the start of GetAzureUsageData and read by MapToRawUsageRecordsOut; mapping
        /// before that call would use null as the default billing subscription.
        /// </summary>
        private string _adminSubscriptionId;

        /// <summary> 
        /// Read Azure Usage Data
        /// </summary>
        [CommandLine(Group = "Azure Usage Data")]
        public void GetAzureUsageData(
            string adminSubscriptionId = "<admin-subscription-id>",
            string azureTenantId = "<azure-tenant-id>",
            string applicaionId = "<aad-application-id>",
            string aadAppPassword = "<aad-app-password>",
            string armBillingServiceURL = "https://management.azure.com",
            string resourceUrl = "https://management.azure.com/",
            string tenantAuthority = "https://login.windows.net/",
            string numberOfDaysOfUsage = "1",
            string numberOfHoursOfNoUsage = "24",
            string takeBatchSize = "1000"
            )
        {
            _adminSubscriptionId = adminSubscriptionId;
            // Initialize Azure Usage Reader
            List<RawUsageRecordsOut> usageRecordsTransformed = new List<RawUsageRecordsOut>();
            var azureUsageReader = new AzureUsageReader(new WAP.Billing.Common.Trisul.TrisulLogWriter());
            var configPropertiesData = new Dictionary<string, string>()
            {
                {"AzureSubscriptionIdCsv", _adminSubscriptionId},
                {"AzureTenantId", azureTenantId},
                {"AadAppId", applicaionId},
                {"AadAppPassword", aadAppPassword},
                {"ARMBillingServiceURL", armBillingServiceURL},
                {"ResourceUrl", resourceUrl},
                {"TenantAuthority", tenantAuthority},
                {"NumberOfDaysOfUsage", numberOfDaysOfUsage},
                {"NumberOfHoursOfNoUsage", numberOfHoursOfNoUsage}
            };
            azureUsageReader.Initialize(configPropertiesData);

            int readBatchSize = takeBatchSize.TryParseInt(0);
            string lastUsageIdData = null;
            // read and store the usage till you have more data to read from last data id
            var rawUsageRecords = new SourceDataCollection<UsageAggregate>();
            int actualUsageRecordsInFeed = 0;
            Console.WriteLine("Reading Records");
            // Stops on null Data or IsSuspendProcessing, like the Stack loop; an exception from
            // ReadAndPersist leaves both the loop and the method, so rows already mapped are not
            // written.
            do
            {
                rawUsageRecords = ReadAndPersist(azureUsageReader, lastUsageIdData, readBatchSize,
                    usageRecordsTransformed, azureTenantId, adminSubscriptionId);
                if (rawUsageRecords.Data == null)
                {
                    break;
                }
                actualUsageRecordsInFeed += rawUsageRecords.Data.Count;
                lastUsageIdData = rawUsageRecords.LastId;
            } while (!rawUsageRecords.IsSuspendProcessing);
            // write to CSV
            if (!usageRecordsTransformed.IsNullOrEmpty())
            {
                // Reached only when rows were mapped, so a run with no data leaves any existing
                // file untouched.
                Console.WriteLine($"\nActual Usage Records: {actualUsageRecordsInFeed}\n");
                Console.WriteLine($"\nTransformed Usage Records: {usageRecordsTransformed.Count}\n");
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
            var message = $"AzureUsageProcessor: Run completed.  {actualUsageRecordsInFeed} records written for Tenant id {azureTenantId}, " +
                          "Admin Subscription id " + adminSubscriptionId;
            Console.WriteLine(message);
            Console.ResetColor();
        }

        /// <summary>
        /// Same column logic and file name as the Stack command's writer, so running either command
        /// overwrites the other's RawUsageRecords.csv. This command never sets UsageSourceString,
        /// so that column prints empty.
        /// </summary>
        static void WriteToCsv(List<RawUsageRecordsOut> usageRecordsTransformed)
        {
            var type = typeof(RawUsageRecordsOut);
            var toExclude = new List<string>();
            toExclude.Add("Properties");
            toExclude.Add("Resources");
            var properties = type.GetProperties().Where(property => !toExclude.Contains(property.Name))
                .OrderBy(p => p.Name); //Change this to change how the columns spit out

            using (var writer = new System.IO.StreamWriter("RawUsageRecords.csv"))
            {
                writer.WriteLine(String.Join(", ", properties.Select(p => p.Name)));
                foreach (var usageRecord in usageRecordsTransformed)
                {
                    writer.WriteLine(String.Join(", ", properties.Select(p => p.GetValue(usageRecord, null))));
                }
            }
        }

        /// <summary>
        /// Appends mapped rows to the caller's list and returns the raw batch for the loop's
        /// checks; batches with null or empty Data are returned unmapped.
        /// </summary>
        private SourceDataCollection<UsageAggregate> ReadAndPersist(AzureUsageReader reader, string lastUsageIdData, int readBatchSize,
            List<RawUsageRecordsOut> usageRecordsTransformed, string tenantId, string adminSubscriptionId)
        {
            var rawUsageRecords = new SourceDataCollection<UsageAggregate>();
            try
            {
                // Read failures are reported here and then rethrown.
                rawUsageRecords = reader.Read(lastUsageIdData, readBatchSize);
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine($"Error reading usage data \n {ex}");
                Console.ResetColor();
                throw;
            }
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
        private List<RawUsageRecordsOut> MapToUsageRecords(ICollection<UsageAggregate> azureUsageRecords)
        {
            List<RawUsageRecordsOut> usageRecords = new List<RawUsageRecordsOut>();
            usageRecords.AddRange(azureUsageRecords.Select(MapToRawUsageRecordsOut));
            return usageRecords;
        }

        private RawUsageRecordsOut MapToRawUsageRecordsOut(UsageAggregate azureRecord)
        {
            // Rows are billed to the admin subscription unless the record carries a tag named
            // SelbeLixBillingSubscriptionId, in any letter case.
            string subscriptionIdForBilling = _adminSubscriptionId;
            IDictionary<string, string> azureRecordProperties = GetAzureUsageRecordProperties(azureRecord);
            // Lower-cased to match the keys AddTagsAsAdditionalProperties builds. For example, tag
            // "SelbeLixBillingSubscriptionId" is stored as "tag_selbelixbillingsubscriptionid".
            string tagVariable = "Tag_SelbeLixBillingSubscriptionId".ToLower();
            if (azureRecordProperties.ContainsKey(tagVariable))
                subscriptionIdForBilling = azureRecordProperties[tagVariable];
            // ProviderName and ServiceType are the same for every Azure row; usage times are
            // converted to UTC through their offsets, and a null time makes DateTimeOffset.Parse
            // throw.
            return new RawUsageRecordsOut
            {
                SubscriptionId = subscriptionIdForBilling,
                ProviderName = "selbelix-azure",
                ServiceType = "AzureUsage",
                Properties = azureRecordProperties,
                Resources = GetAzureStackUsageRecordResources(azureRecord),
                StartTime = DateTimeOffset.Parse(azureRecord.properties?.usageStartTime).UtcDateTime,
                EndTime = DateTimeOffset.Parse(azureRecord.properties?.usageEndTime).UtcDateTime
            };
        }
        /// <summary>
        /// Builds one entry from the upper-cased meter id to the quantity as an invariant-culture
        /// string, so 2.5 stays "2.5" in any locale.
        /// </summary>
        private Dictionary<string, string> GetAzureStackUsageRecordResources(UsageAggregate usageRecord)
        {
            if (usageRecord == null)
                return null;

            var resource = new Dictionary<string, string>
            {
                {
                    usageRecord.properties?.meterId.ToUpper(),
                    usageRecord.properties?.quantity.ToString(CultureInfo.InvariantCulture)
                }
            };
            return resource;
        }

        /// <summary>
        /// Reads InstanceData without a guard and takes MeterName, MeterCategory and Unit straight
        /// from the record, so they are null when it lacks them; there is no MeterRegion key and
        /// additional info is not expanded into AdditionalInfo_ keys.
        /// </summary>
        private IDictionary<string, string> GetAzureUsageRecordProperties(UsageAggregate usageRecord)
        {
            if (usageRecord == null)
                return null;
            var properties = usageRecord.properties;
            MicrosoftResourcesDataType msResources = properties?.InstanceData?.MicrosoftResources;
            string tags = msResources?.tags != null ? JsonConvert.SerializeObject(msResources.tags) : String.Empty;
            string infoFields = properties?.infoFields != null ? JsonConvert.SerializeObject(properties?.infoFields) : String.Empty;
            // Serializing even a string token yields quoted JSON, so the text abc is stored as
            // "abc" with its quotes.
            string additionalInfo = msResources?.additionalInfo != null ? JsonConvert.SerializeObject(msResources?.additionalInfo) : String.Empty;

            var recordProperties = new Dictionary<string, string>
            {
                {"Id", usageRecord.id},
                {"Name", usageRecord.name},
                {"Type", usageRecord.type},
                {"SubscriptionId", properties?.subscriptionId},
                {"UsageStartTime", properties?.usageStartTime},
                {"UsageEndTime", properties?.usageEndTime},
                {"ResourceUri", msResources?.resourceUri},
                {"Location", msResources?.location},
                {"Tags", tags},
                {"AdditionalInfo", additionalInfo},
                {"OrderNumber", msResources?.orderNumber},
                {"PartNumber", msResources?.partNumber},
                {"Quantity", properties?.quantity.ToString(CultureInfo.InvariantCulture)},
                {"MeterId", properties?.meterId},
                {"MeterName", properties?.meterName},
                {"MeterCategory", properties?.meterCategory},
                {"MeterSubCategory", properties?.meterSubCategory},
                {"Unit", properties?.unit}
            };
            // Runs after the fixed keys exist, and the tag_ prefix keeps tag entries from
            // colliding with them.
            if (!tags.IsNullOrEmpty())
                AddTagsAsAdditionalProperties(msResources.tags, recordProperties);
            return recordProperties;
        }

        /// <summary>
        /// The whole key is lower-cased, prefix included, so tag Env gives tag_env; two tags
        /// differing only in case map to one key and the first enumerated is kept.
        /// </summary>
        private static void AddTagsAsAdditionalProperties(Dictionary<string, string> tags, Dictionary<string, string> properties)
        {
            // Adding individual tags as additional properties
            foreach (KeyValuePair<string, string> tag in tags)
            {
                var tagKey = ("Tag_" + tag.Key).ToLower();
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
