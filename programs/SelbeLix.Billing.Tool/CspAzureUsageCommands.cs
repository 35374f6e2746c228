/*
 * Pulls Partner Center Azure utilization records for one customer subscription in batches, maps
 * each record to a UsageRecordData and writes the mapped records to a CSV file.
 * GetCspAzureUsageData drives the run. It hands the switch values to a CspUsageReader through
 * Initialize. It then calls ReadAndPersist in a loop, feeding the LastId of each batch into the
 * next read until the reader sets IsSuspendProcessing or returns no data. Each batch passes
 * through MapToUsageRecords, which builds the property and resource dictionaries per record.
 * WriteToCsv runs once at the end over the whole accumulated list.
 */
using System;
using System.Collections.Generic;
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.CSP;
using System.Linq;
using System.Reflection;
using System.IO;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using Microsoft.Store.PartnerCenter.Models.Utilizations;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using System.Globalization;
using Newtonsoft.Json;

namespace SelbeLix.Billing.Tool
{
    /// <summary>
    /// The switch properties are copied as unvalidated strings into the reader's configuration
    /// under keys equal to their own names; AzureSubscriptionId and CustomerId are also read by the
    /// mapping and the final message.
    /// </summary>
    public class CspAzureUsageCommands : CommandLineBase
    {
        [CommandLineSwitch]
        public string CustomerId { get; set; }

        [CommandLineSwitch]
        public string AzureSubscriptionId { get; set; }

        [CommandLineSwitch]
        public string AadAppId { get; set; }

        [CommandLineSwitch]
        public string AadUsername { get; set; }

        [CommandLineSwitch]
        public string AadPassword { get; set; }

        [CommandLineSwitch]
        public string ResourceUrl { get; set; }

        [CommandLineSwitch]
        public string TenantAuthority { get; set; }

        [CommandLineSwitch]
        public string CommonDomain { get; set; }

        [CommandLineSwitch]
        public string NumberOfDaysOfUsage { get; set; }

        [CommandLineSwitch]
        public string NumberOfHoursOfNoUsage { get; set; }

        /// <summary>
        /// All mapped records stay in memory until the reader stops, so the CSV is written only
        /// after the last batch.
        /// </summary>
        [CommandLine(Group = "Get Csp Azure Usage Data")]
        public void GetCspAzureUsageData(string takeBatchSize = "1000")
        {
            var processor = new CspUsageReader(new TrisulLogWriter());

            var configData = new Dictionary<string, string>
            {
                { "CustomerId", CustomerId },
                { "AzureSubscriptionId", AzureSubscriptionId },
                { "AadAppId", AadAppId },
                { "AadUsername", AadUsername },
                { "AadPassword", AadPassword },
                { "ResourceUrl", ResourceUrl },
                { "TenantAuthority", TenantAuthority },
                { "CommonDomain", CommonDomain },
                { "NumberOfDaysOfUsage", NumberOfDaysOfUsage },
                { "NumberOfHoursOfNoUsage", NumberOfHoursOfNoUsage },
            };

            // Initialize is called before the first Read so the reader holds the switch values
            // when reading begins.
            processor.Initialize(configData);

            // The converted int is passed unchanged as the batch size of every Read call.
            var batchSize = takeBatchSize.TryParseInt(0);

            var usageRecordsTransformed = new List<UsageRecordData>();

            // Null on the first Read; afterwards it holds the previous batch's LastId so each read
            // continues where the last one ended.
            string lastIdData = null;

            // Replaced on the first loop pass; it only gives the variable a value before the
            // do/while.
            SourceDataCollection<Microsoft.Store.PartnerCenter.Models.Utilizations.AzureUtilizationRecord> processedResult = new SourceDataCollection<Microsoft.Store.PartnerCenter.Models.Utilizations.AzureUtilizationRecord>();

            // Counts source records; MapToUsageRecords maps one to one, so this equals the
            // transformed count printed below.
            int actualRecordCount = 0;
            Console.WriteLine("Reading CSP Usage Records");
            // The body runs at least once; e.g. batches of 1000, 1000 and 400, with suspension set
            // on the third, give 2400 records.
            do
            {
                processedResult = ReadAndPersist(processor, lastIdData, batchSize);
                // A null Data ends the loop at once, whatever IsSuspendProcessing says, and that
                // batch's LastId is not kept.
                if (processedResult.Data != null)
                {
                    usageRecordsTransformed.AddRange(MapToUsageRecords(processedResult.Data));
                    actualRecordCount += processedResult.Data.Count;
                    lastIdData = processedResult.LastId;
                }
                else
                {
                    break;
                }
            } while (!processedResult.IsSuspendProcessing);

            // When nothing was read, the count lines and the CSV are skipped, but the completion
            // message still prints with a count of 0.
            if (!usageRecordsTransformed.IsNullOrEmpty())
            {
                Console.WriteLine($"\nActual Usage Records: {actualRecordCount}\n");
                Console.WriteLine($"\nTransformed Usage Records: {usageRecordsTransformed.Count}\n");
                // A failure while writing the file is reported and swallowed, so the run still
                // ends with the success message.
                try
                {
                    WriteToCsv(usageRecordsTransformed);
                }
                catch (Exception ex)
                {
                    ConsoleWrite.Error($"Error in writing usage data \n {ex.ToString()}");
                }
            }
            
            // Reports the number of records read, even when writing the CSV failed.
            var result = $"Csp Usage Record Process: Run completed.  {actualRecordCount} records written for Customer id {CustomerId}, " +
                         "Azure Subscription id " + AzureSubscriptionId;
            
            ConsoleWrite.Success(result);
        }

        /// <summary>
        /// Reads a batch of usage data
        /// </summary>
        private SourceDataCollection<AzureUtilizationRecord> ReadAndPersist(CspUsageReader reader, string lastUsageIdData, int readBatchSize)
        {
            var processedData = reader.Read(
               lastUsageIdData,
               readBatchSize);
            return processedData;
        }
        
        /// <summary>
        /// Writes a header of UsageRecordData's public instance property names in alphabetical
        /// order, leaving out the two dictionary properties. It then writes one line per record,
        /// with the values in that same order joined by comma and space. Values go through
        /// string.Join, so a null becomes an empty field and no value is quoted.
        /// </summary>
        private void WriteToCsv(List<UsageRecordData> usageRecordsTransformed)
        {
            var propertyTypeMap = typeof(UsageRecordData);
            List<string> toExclude = new List<string>();
            toExclude.Add("Properties");
            toExclude.Add("Resources");
            // Ordering by name gives the header and each row one shared column order each time the
            // sequence is enumerated.
            var properties = propertyTypeMap.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(property => !toExclude.Contains(property.Name)).OrderBy(p=>p.Name);
            // A relative path, so the file lands in the current working directory and replaces any
            // file of that name.
            using (var writer = new StreamWriter("RawUsageRecords.csv"))
            {
                writer.WriteLine(string.Join(", ", properties.Select(p => p.Name)));

                foreach (var usageRecord in usageRecordsTransformed)
                {
                    writer.WriteLine(string.Join(", ", properties.Select(p => p.GetValue(usageRecord, null))));
                }
            }
        }

        /// <summary>
        /// Keeps the batch order, one output record per input record.
        /// </summary>
        private List<UsageRecordData> MapToUsageRecords(ICollection<AzureUtilizationRecord> azureUtilizationRecords)
        {
            var result = new List<UsageRecordData>();
        
            result.AddRange(azureUtilizationRecords.Select(MapToUsageRecordData));
            return result;
        }

        /// <summary>
        /// This method maps Csp Azure usage record to own csp usage record
        /// </summary>
        /// <param name="azureUtilization">The azure utilization.</param>
        /// <returns></returns>
        private UsageRecordData MapToUsageRecordData(AzureUtilizationRecord azureUtilization)
        {
            // Every record gets the subscription id from the command-line switch, not a value
            // taken from the utilization record.
            var externalSubscriptionId = AzureSubscriptionId;

            // Start and end times keep only the DateTime part of the DateTimeOffset values,
            // dropping the offset; CreatedTime is stamped in UTC per record at mapping time.
            return new UsageRecordData
            {
                SubscriptionId = externalSubscriptionId,
                ExternalRecordId = "-1",
                ProviderName = "selbelix-csp",
                ServiceType = "CSPUsage",
                Properties = GetCspUsageRecordProperties(azureUtilization),
                Resources = GetCspUsageRecordResources(azureUtilization),
                StartTime = azureUtilization.UsageStartTime.DateTime,
                EndTime = azureUtilization.UsageEndTime.DateTime,
                CreatedTime = DateTime.UtcNow,
                IsProcessed = false,
                UsageSourceString = UsageSourceEnum.CspUsage.ToString()
            };
        }

        /// <summary>
        /// This method maps quantities associate to the cummulative input resource
        /// Ex: For cummulative resource id X, Output is Key: X, Value: quantity
        /// </summary>
        private Dictionary<string, string> GetCspUsageRecordResources( AzureUtilizationRecord azureUtilization)
        {
            if(azureUtilization == null )
                return null;

            // The single entry is keyed by the upper-cased resource id, e.g. "ab12" becomes
            // "AB12"; invariant culture writes 1.5 with a dot whatever the machine culture.
            var result = new Dictionary<string, string>
            {
                { azureUtilization.Resource.Id.ToUpper(), azureUtilization.Quantity.ToString(CultureInfo.InvariantCulture) }
            };

            return result;
        }

        /// <summary>
        /// Creates dictionary of standard properties for given usage record. There is a standard property "tags" where
        /// all user defined tags are added as a Json
        /// and also each tag is created as a property named tag_*
        /// </summary>
        /// <param name="azureUtilization">usage record</param>
        /// <returns>AzureUsageRecord.properties dictionary</returns>
        private IDictionary<string, string> GetCspUsageRecordProperties(AzureUtilizationRecord azureUtilization)
        {
            if (azureUtilization == null)
                return null;

            AzureInstanceData instanceData = azureUtilization.InstanceData;
            AzureResource azureResource = azureUtilization.Resource;
            // An empty string, not null, marks missing tags or info fields; the check before
            // adding tag_ entries tests exactly this.
            string tagsJson = instanceData?.Tags != null ? JsonConvert.SerializeObject(instanceData.Tags) : string.Empty;
            var infoFieldsJson = azureUtilization.InfoFields != null ? JsonConvert.SerializeObject(azureUtilization.InfoFields) : string.Empty;
            // Values read through the null-conditional operator are stored as null when instance
            // data or resource is missing; the usage times use the current culture's default
            // DateTimeOffset format.
            var result = new Dictionary<string, string>
            {
                { "infoFields", infoFieldsJson },
                { "location", instanceData?.Location },
                { "orderNumber", instanceData?.OrderNumber },
                { "partNumber", instanceData?.PartNumber },
                { "resourceUri", instanceData?.ResourceUri?.ToString() },
                { "tags", tagsJson },
                { "quantity", azureUtilization.Quantity.ToString(CultureInfo.InvariantCulture) },
                { "resourceCategory", azureResource?.Category },
                { "resourceId", azureResource?.Id },
                { "resourceName", azureResource?.Name },
                { "resourceRegion", azureResource?.Region },
                { "resourceSubcategory", azureResource?.Subcategory },
                { "unit", azureUtilization.Unit },
                { "usageStartTime", azureUtilization.UsageStartTime.ToString() },
                { "usageEndTime", azureUtilization.UsageEndTime.ToString() },

            };

            // tagsJson is non-empty only when Tags was non-null, so instanceData cannot be null
            // here.
            if (!tagsJson.IsNullOrEmpty()) AddTagsAsAdditionalProperties(instanceData.Tags, result);
            return result;
        }


        /// <summary>
        /// Add tags as additional properties.
        /// </summary>
        private static void AddTagsAsAdditionalProperties(IDictionary<string, string> tags, Dictionary<string, string> properties)
        {
            foreach (var tag in tags)
            {
                // Lower-casing maps tags such as "Env" and "ENV" to the same key "tag_env".
                var newResourceInfoKey = ("tag_" + tag.Key).ToLower();
                
                // On such a collision the first tag in enumeration order is kept and later ones
                // are silently dropped.
                if (!properties.ContainsKey(newResourceInfoKey))
                {
                    try
                    {
                        properties.Add(newResourceInfoKey, tag.Value);
                    }
                    catch (Exception ex)
                    {
                        // The error is logged and the loop continues with the remaining tags.
                        ConsoleWrite.Error("Exception adding tags in properties: \n" + ex);
                    }
                }
            }
        }

    }


}
