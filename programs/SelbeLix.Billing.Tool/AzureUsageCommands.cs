/*
 * Reads Azure usage aggregates in batches through AzureUsageReader and turns each one into a
 * RawUsageRecordsOut that holds a flat property dictionary and a meter-to-quantity resource map.
 * At the end it writes the collected records to a CSV file in the working directory.
 * GetAzureUsageData runs a loop that calls ReadAndPersist, passing each batch's LastId back as the
 * cursor for the next read. The loop stops when a batch's Data is null or the reader sets
 * IsSuspendProcessing. ReadAndPersist appends mapped records to a list owned by the caller.
 * Mapping reads the _adminSubscriptionId field, so that field must be set before the first read,
 * and a record's tags can override it.
 */
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.Azure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SelbeLix.Billing.Tool
{
    public class AzureUsageCommands : CommandLineBase
    {
        /// <summary>
        /// Set at the start of every GetAzureUsageData run and read by MapToRawUsageRecordsOut as
        /// the default owner of each record, so mapping relies on the run having assigned it first.
        /// </summary>
        private string _adminSubscriptionId;

        /// <summary>
        /// Every parameter is a string because all except takeBatchSize go straight into the
        /// string-valued configuration dictionary passed to the reader's Initialize.
        /// </summary>
        [CommandLine(Group = "Azure Usage Data")]
        public void GetAzureUsageData(
            string adminSubscriptionId = "00000000-0000-0000-0000-000000000000",
            string azureTenantId = "00000000-0000-0000-0000-000000000000",
            string applicaionId = "00000000-0000-0000-0000-000000000000",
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
            List<RawUsageRecordsOut> usageRecordsTransformed = new List<RawUsageRecordsOut>();

            var usageReader = new AzureUsageReader(new TrisulLogWriter());
            // takeBatchSize is not in this dictionary because it is passed separately as the take
            // count on every Read call.
            var configuration = new Dictionary<string, string>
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
            usageReader.Initialize(configuration);

            // The batch size string is converted once here and reused for every batch, for example
            // "1000" asks each Read for up to 1000 aggregates.
            var readBatchSize = StringExtenstions.TryParseInt(takeBatchSize, 0);

            // Initialize last usage id read
            string lastUsageId = null;

            // This empty collection is only a placeholder, because the do-while always reads at
            // least once and replaces it.
            var usageAggregate = new SourceDataCollection<UsageAggregate>();
            var actualUsageRecordsCount = 0;
            Console.WriteLine("Reading Records");
            do
            {
                // Each call appends its mapped records to usageRecordsTransformed, so the list
                // grows across batches and is written only after the loop ends.
                usageAggregate = ReadAndPersist(usageReader, lastUsageId, readBatchSize, usageRecordsTransformed, azureTenantId, adminSubscriptionId);

                // processed all usage data
                if (usageAggregate.Data == null) { break; }

                // Counts raw aggregates per batch; an empty but non-null batch adds 0 and the loop
                // then depends on IsSuspendProcessing to stop.
                actualUsageRecordsCount += usageAggregate.Data.Count;
                // The cursor advances to the batch's last id, so a batch ending at id X makes the
                // next call Read(X, readBatchSize).
                lastUsageId = usageAggregate.LastId;
            } while (!usageAggregate.IsSuspendProcessing);

            // The CSV is written only when at least one record was mapped, and a write failure is
            // reported without rethrowing, so the completion message below still prints.
            if (!usageRecordsTransformed.IsNullOrEmpty())
            {
                Console.WriteLine($"\nActual Usage Records: {actualUsageRecordsCount}\n");
                Console.WriteLine($"\nTransformed Usage Records: {usageRecordsTransformed.Count}\n");

                try
                {
                    WriteToCsv(usageRecordsTransformed);
                }
                catch (Exception e)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine($"Error in writing usage data \n {e}");
                    Console.ResetColor();
                }
            }


            Console.ForegroundColor = ConsoleColor.Green;
            var message = $"AzureUsageProcessor: Run completed.  {actualUsageRecordsCount} records written for Tenant id {azureTenantId}, " +
                $"Admin Subscription id {adminSubscriptionId}";
            Console.WriteLine(message);
            Console.ResetColor();
        }

        /// <summary>
        /// Columns come from reflection over the public instance properties of RawUsageRecordsOut,
        /// leaving out the dictionary-valued Properties and Resources. The file name is fixed and
        /// relative to the working directory, and StreamWriter overwrites any existing file there.
        /// </summary>
        private static void WriteToCsv(List<RawUsageRecordsOut> usageRecordsTransformed)
        {
            Type itemType = typeof(RawUsageRecordsOut);
            List<string> toExclude = new List<string>();

            toExclude.Add("Properties");
            toExclude.Add("Resources");

            // Sorting by name gives a stable column order, so the header line and every data row
            // list properties in the same sequence even though props is enumerated once per line.
            var props = itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                                .Where(property => !toExclude.Contains(property.Name))
                                .OrderBy(p=>p.Name);

            var fileName = $"RawUsageRecords.csv";
            using (var writer = new StreamWriter(fileName))
            {
                writer.WriteLine($"{String.Join(", ", props.Select(p => p.Name))}");
                foreach (RawUsageRecordsOut usageRecord in usageRecordsTransformed)
                {
                    // GetValue returns object, and String.Join turns each value into text with
                    // ToString, writing a null value as an empty field.
                    writer.WriteLine(String.Join(", ", props.Select(p => p.GetValue(usageRecord))));
                }
            }
        }

        /// <summary>
        /// Reads usage data from an azure meter and saves it after converting to uniform record format
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="lastUsageIdData"></param>
        /// <param name="readBatchSize"></param>
        /// <param name="usageRecordsTransformed"></param>
        /// <returns></returns>
        private SourceDataCollection<UsageAggregate> ReadAndPersist(
            AzureUsageReader reader,
            string lastUsageIdData,
            int readBatchSize,
            List<RawUsageRecordsOut> usageRecordsTransformed,
            string tenantId,
            string adminSubscriptionId
            )
        {
            // A failed read is reported and rethrown.
            SourceDataCollection<UsageAggregate> usageAggregate = new SourceDataCollection<UsageAggregate>();
            // A read failure is printed and rethrown, so the whole run ends and records already
            // collected in the list are never written to the CSV.
            try
            {
                usageAggregate = reader.Read(lastUsageIdData, readBatchSize);
            }
            catch (Exception e)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine($"Error reading usage data \n {e}");
                Console.ResetColor();
                throw;
            }

            // Returning the collection unchanged on null or empty data lets the caller's null
            // check end the loop, while an empty non-null batch adds nothing.
            ICollection<UsageAggregate> azureUsageRecords = usageAggregate.Data;

            // processed all usage data
            if (azureUsageRecords == null || azureUsageRecords.Count == 0)
                return usageAggregate;

            usageRecordsTransformed.AddRange(MapToUsageRecords(azureUsageRecords));

            Console.ForegroundColor = ConsoleColor.Green;
            // The record is only added to the in-memory list at this point; the file is produced
            // by WriteToCsv after all batches.
            var message = $"AzureStackUsageProcessor - {usageAggregate.LastId} saved for tenant id {tenantId} and Admin Subscription id " + adminSubscriptionId;
            Console.WriteLine(message);
            Console.ResetColor();

            return usageAggregate;
        }

        private List<RawUsageRecordsOut> MapToUsageRecords(ICollection<UsageAggregate> azureUsageRecords)
        {
            List<RawUsageRecordsOut> _return = new List<RawUsageRecordsOut>();
            // Select maps one output per aggregate in the same order, so the transformed count
            // always equals the raw count.
            _return.AddRange(azureUsageRecords.Select(MapToRawUsageRecordsOut));

            return _return;
        }

        private RawUsageRecordsOut MapToRawUsageRecordsOut(UsageAggregate azureRecord)
        {
            // By default the record is owned by the subscription the tool was run for, and the tag
            // check below may replace that owner.
            var adminSubscriptionGuid = _adminSubscriptionId;
            var usageRowProperties = GetAzureUsageRecordProperties(azureRecord);
            // Lower-casing matches the key format built by AddTagsAsAdditionalProperties, where a
            // tag named SelbeLixBillingSubscriptionId is stored as
            // tag_selbelixbillingsubscriptionid.
            var tagSelbeLixBillingSubscriptionId = "Tag_SelbeLixBillingSubscriptionId".ToLower();

            // if SubscriptionId is attached to UsageEvent such as storage usage in MdPs
            //     Storage usage events contains tags, which carry information about the actual user's subscription id
            //     Use the subscriptionId provided for restricting events of the other users' subscriptions
            //     But use the tagged subscription id as the owner of the record
            if (usageRowProperties.ContainsKey(tagSelbeLixBillingSubscriptionId))
                adminSubscriptionGuid = usageRowProperties[tagSelbeLixBillingSubscriptionId];

            // Start and end times are parsed together with their offsets and then converted to
            // UTC, so a time of 10:00 with offset +02:00 is stored as 08:00.
            return new RawUsageRecordsOut
            {
                SubscriptionId = adminSubscriptionGuid,
                ProviderName = "selbelix-azure",
                ServiceType = "AzureUsage",
                Properties = usageRowProperties,
                Resources = GetAzureStackUsageRecordResources(azureRecord),
                StartTime = DateTimeOffset.Parse(azureRecord.properties?.usageStartTime).UtcDateTime,
                EndTime = DateTimeOffset.Parse(azureRecord.properties?.usageEndTime).UtcDateTime
            };
        }

        /// <summary>
        /// Builds a single-entry map whose key is the upper-cased meter id and whose value is the
        /// quantity formatted with the invariant culture, so the decimal separator is always a
        /// period whatever the machine's culture.
        /// </summary>
        private Dictionary<string, string> GetAzureStackUsageRecordResources(UsageAggregate usageRecord)
        {
            if (usageRecord == null) return null;

            Dictionary<string, string> resources = new Dictionary<string, string>
            {
                { usageRecord.properties?.meterId.ToUpper(), usageRecord.properties?.quantity.ToString(CultureInfo.InvariantCulture) } // Azure Stack expects MeterId to be in upper case for it to be matched with resource
            };

            return resources;
        }

        /// <summary>
        /// Flattens one aggregate into string key-value pairs, storing nested tags and
        /// additionalInfo as JSON text or as an empty string when they are absent.
        /// </summary>
        private IDictionary<string, string> GetAzureUsageRecordProperties(UsageAggregate usageRecord)
        {
            if (usageRecord == null) return null;
            var usgProperties = usageRecord.properties;
            var instanceData = usgProperties?.InstanceData?.MicrosoftResources;

            var tagKeyValues = instanceData?.tags != null ? JsonConvert.SerializeObject(instanceData.tags) : String.Empty;
            var infoFields = usgProperties?.infoFields != null ? JsonConvert.SerializeObject(usgProperties?.infoFields) : String.Empty;
            var additionalInfos = instanceData?.additionalInfo != null ? JsonConvert.SerializeObject(instanceData.additionalInfo) : String.Empty;

            var properties = new Dictionary<string, string>
            {
                {"Id", usageRecord.id},
                {"Name", usageRecord.name},
                {"Type", usageRecord.type},

                {"SubscriptionId", usgProperties?.subscriptionId},
                {"UsageStartTime", usgProperties?.usageStartTime},
                {"UsageEndTime", usgProperties?.usageEndTime},
                {"ResourceUri", instanceData?.resourceUri},
                {"Location", instanceData?.location},
                {"Tags", tagKeyValues},
                {"AdditionalInfo", additionalInfos},
                {"OrderNumber", instanceData?.orderNumber},
                {"PartNumber", instanceData?.partNumber},
                {"Quantity", usgProperties?.quantity.ToString(CultureInfo.InvariantCulture)},
                {"MeterId", usgProperties?.meterId},
                {"MeterName", usgProperties?.meterName},
                {"MeterCategory", usgProperties?.meterCategory},
                {"MeterSubCategory", usgProperties?.meterSubCategory},
                {"Unit", usgProperties?.unit}
            };

            // A non-empty serialized tag set means instanceData.tags exists, so each tag is also
            // added as its own lowercased tag_ key for the subscription lookup.
            if (!tagKeyValues.IsNullOrEmpty())
                AddTagsAsAdditionalProperties(instanceData.tags, properties);

            return properties;
        }

        /// <summary>
        /// Associated AzureTag with records for Subscription redirect support: ARM based Storage usage events are not tagged to end user subscription id
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="properties"></param>
        private static void AddTagsAsAdditionalProperties(Dictionary<string, string> tags, Dictionary<string, string> properties)
        {
            // Every tag key gets the tag_ prefix and is lowercased, so it cannot collide with the
            // fixed keys. When two tags differ only in case, the ContainsKey check keeps the first
            // one seen.
            foreach (KeyValuePair<string, string> tag in tags)
            {
                var tagKey = ("Tag_" + tag.Key).ToLower();

                if (!properties.ContainsKey(tagKey))
                {
                    try
                    {
                        properties.Add(tagKey, tag.Value);
                    }
                    catch (Exception e)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        Console.WriteLine($"Exception adding tags in properties json: \n" + e);
                        Console.ResetColor();
                    }
                }
            }
        }
    }
}
