/*
 * Pulls Azure usage aggregates in batches through an AzureUsageReader, turns each one into a
 * UsageRecordData row, and stores the rows while moving a saved last-usage-id checkpoint forward.
 * DoProcessing checks the Enabled setting and then runs GetAzureUsageData. That method initializes
 * the reader from the settings, reads the checkpoint from the state manager, and calls
 * ReadAndPersist repeatedly until a batch is empty or asks to suspend. ReadAndPersist stores each
 * batch and then its checkpoint, so a later run resumes after the last stored batch. The mapping
 * methods copy record fields into a string property bag, add each resource tag as its own
 * property, and let one tag override the subscription id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.UsageAggregator.Helpers;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;


namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.Azure
{
    internal sealed class AzureUsageRecordProcessor : AggregatorBase
    {
        /// <summary>
        /// Source name for every log line here, including those from the static tag helper.
        /// </summary>
        public static readonly string LogSourceName = "AzureUsageProcessor";
        private readonly AzureUsageRecordProcessorSettings _settings;
        private readonly CoreSettings _coreSettings;

        public AzureUsageRecordProcessor(AzureUsageRecordProcessorSettings settings, CoreSettings coreSettings,
            string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = settings;
            _coreSettings = coreSettings;
        }

        /// <summary>
        /// The state key is the class name plus "-AzureUsage". The read in GetAzureUsageData and
        /// the write in ReadAndPersist must use this same key for the checkpoint to carry over
        /// between runs.
        /// </summary>
        public static string AzureUsageStateName => typeof(AzureUsageRecordProcessor).Name + "-AzureUsage";

        internal override async Task<bool> DoProcessing()
        {
            // bool.Parse accepts only "true" or "false" (case-insensitive) and throws on anything
            // else, including null. The method returns false on both paths.
            if (!bool.Parse(_settings.Enabled))
            {
                Log.WriteInfo(LogSourceName, "AzureUsageProcessor: Disabled in settings file.");
                return await Task.FromResult(false);
            }

            Log.WriteInfo(LogSourceName, "AzureUsageProcessor: Started processing Tenant Id: {0}, Subscription Id: {1}",
                              _settings.AzureTenantId, _settings.AzureSubscriptionIdCsv);
            // Runs synchronously, blocking on state calls through Result and Wait, so all batches
            // are done before DoProcessing returns.
            GetAzureUsageData();
            return await Task.FromResult(false);
        }

        private void GetAzureUsageData()
        {
            var lanvitorLogWriter = new TrisulLogWriter();
            var reader = new AzureUsageReader(lanvitorLogWriter);

            var azureUsageProcessorSettings = new Dictionary<string, string>
            {
                { "AzureSubscriptionIdCsv", _settings.AzureSubscriptionIdCsv },
                { "AzureTenantId", _settings.AzureTenantId },
                { "AadAppId", _settings.AadAppId },
                { "AadAppPassword", _settings.AadAppPassword },
                { "ARMBillingServiceURL", _settings.ARMBillingServiceURL },
                { "ResourceUrl", _settings.ResourceUrl },
                { "TenantAuthority", _settings.TenantAuthority },
                { "NumberOfDaysOfUsage", _settings.NumberOfDaysOfUsage },
                { "NumberOfHoursOfNoUsage", _settings.NumberOfHoursOfNoUsage }
            };

            // Initialize must run before Read. It receives the settings as a string map under the
            // key names listed above.
            reader.Initialize(azureUsageProcessorSettings);
            var lastUsageIdData = stateManager.GetLastUsageIdDataAsync(AzureUsageStateName).Result;
            Log.WriteInfo(LogSourceName, "AzureUsageProcessor: AzureUsageStateName - {0} read for tenant id {1} and azure subscription id {2}",
                              lastUsageIdData, _settings.AzureTenantId, _settings.AzureSubscriptionIdCsv);

            // A non-numeric ReadBatchSize throws here, before any read is made.
            var batchSize = int.Parse(_settings.ReadBatchSize);

             SourceDataCollection<UsageAggregate> Data;
             var azureRecordsCount = 0;
            // The loop ends when a batch comes back with null Data or with IsSuspendProcessing
            // set.
            do
            {
                Log.WriteInfo(LogSourceName, "AzureUsageProcessor: Querying for Last Usage Id - {0}, Batch size {1}",
                              lastUsageIdData, batchSize);

                Data = ReadAndPersist(reader, lastUsageIdData, batchSize);
                // Null Data means ReadAndPersist wrote neither records nor state, so the stored
                // checkpoint stays where it was.
                if (Data.Data == null)
                {
                    break;
                }
                azureRecordsCount += Data.Data.Count;
                // Feeding LastId back makes the next read start after this batch rather than
                // re-reading it.
                lastUsageIdData = Data.LastId;

            } while (!Data.IsSuspendProcessing);

            Log.WriteInfo(LogSourceName, "AzureUsageProcessor: Run completed.  {0} records written for tenant id {1} and azure subscription id {2}",
                              azureRecordsCount, _settings.AzureTenantId, _settings.AzureSubscriptionIdCsv);
        }

        private SourceDataCollection<UsageAggregate> ReadAndPersist(AzureUsageReader reader, string lastUsageIdData, int readBatchSize)
        {
            // Reads up to readBatchSize usage aggregates following lastUsageIdData.
            var usageRecords = reader.Read(lastUsageIdData, readBatchSize);

            // The repository is disposed on every exit path, including the early return for an
            // empty batch.
            using (var repo = RepoFactory.Create())
            {
                if (usageRecords.Data == null)
                {
                    return usageRecords;
                }

                // Records are added before the checkpoint is saved. If the state write throws, the
                // stored checkpoint is unchanged and the next run starts from the old id.
                var records = MapToUsageRecords(usageRecords.Data);
                repo.AddUsageRecords(records);
                // Blocks on the returned task, so the log line below runs only after the state
                // write finishes.
                stateManager.SetLastUsageIdDataAsync(AzureUsageStateName, usageRecords.LastId, DateTime.Now).Wait();
                Log.WriteInfo(LogSourceName, "AzureUsageProcessor: AzureUsageStateName - {0} saved for tenant id {1} and azure subscription id {2}",
                                  usageRecords.LastId, _settings.AzureTenantId, _settings.AzureSubscriptionIdCsv);
            }
            return usageRecords;
        }

        private List<UsageRecordData> MapToUsageRecords(ICollection<UsageAggregate> azureUsageRecords)
        {
            var usageRecords = new List<UsageRecordData>();
            usageRecords.AddRange(azureUsageRecords.Select(MapToUsageRecordData));
            return usageRecords;
        }

        private UsageRecordData MapToUsageRecordData(UsageAggregate azureRecord)
        {
            // Falls back to the whole configured CSV string when the record carries no
            // subscription tag.
            var subscriptionId = _settings.AzureSubscriptionIdCsv;
            var properties = GetAzureUsageRecordProperties(azureRecord);
            // Lowercased to match the keys that AddTagsAsAdditionalProperties builds from "Tag_"
            // plus the tag name. For example, a tag SelbeLixBillingSubscriptionId = "sub-7" is
            // stored as "tag_selbelixbillingsubscriptionid" and gives SubscriptionId "sub-7".
            var SelbeLixBillingSubscriptionId = "Tag_SelbeLixBillingSubscriptionId".ToLower();

            if (properties.ContainsKey(SelbeLixBillingSubscriptionId))
            {
                subscriptionId = properties[SelbeLixBillingSubscriptionId];
            }
            else
            {
                // Called only for records without the tag, passing the configured id and the
                // repository factory.
                SubscriptionMappingHelper.AddExternalSubscriptionId(subscriptionId, RepoFactory);              
            }

            // Every row is marked unprocessed, with the fixed provider "selbelix-azure", service
            // type "AzureUsage" and ExternalRecordId "-1".
            var usageRecord = new UsageRecordData
            {
                SubscriptionId = subscriptionId,
                ExternalRecordId = "-1",
                ProviderName = "selbelix-azure",
                ServiceType = "AzureUsage",
                Properties = properties,
                Resources = GetAzureUsageRecordResources(azureRecord),
                StartTime = DateTimeOffset.Parse(azureRecord.properties?.usageStartTime).UtcDateTime,
                EndTime = DateTimeOffset.Parse(azureRecord.properties?.usageEndTime).UtcDateTime,
                CreatedTime = DateTime.UtcNow,
                IsProcessed = false,
                UsageSourceString = UsageSourceEnum.AzureMandateUsage.ToString()
            };

            return usageRecord;
        }

        private Dictionary<string, string> GetAzureUsageRecordResources(UsageAggregate usageRecord)
        {
            // A null record yields null instead of a map.
            if (usageRecord == null) return null;

            // Builds one entry: the upper-cased meter id mapped to the quantity. The invariant
            // culture keeps '.' as the decimal separator, so 2.5 stays "2.5" even under a culture
            // that writes "2,5".
            var properties = new Dictionary<string, string>
            {
                {usageRecord.properties?.meterId.ToUpper(), usageRecord.properties?.quantity.ToString(CultureInfo.InvariantCulture)}
            };

            return properties;
        }

        private IDictionary<string, string> GetAzureUsageRecordProperties(UsageAggregate usageRecord)
        {
            if (usageRecord == null) return null;

            var properties = usageRecord.properties;
            var microsoftResources = properties?.InstanceData?.MicrosoftResources;
            // Tags and additional info are stored as JSON text, or as an empty string when absent,
            // never null.
            var azureTags = microsoftResources?.tags != null ? JsonConvert.SerializeObject(microsoftResources.tags) : string.Empty;
            var azureInfoFields = properties?.infoFields != null ? JsonConvert.SerializeObject(properties
              ?.infoFields) : string.Empty;
            var additionalInfo = microsoftResources?.additionalInfo != null ? JsonConvert.SerializeObject(microsoftResources
                .additionalInfo) : string.Empty;

            // Null-conditional access leaves a value null when an intermediate object is missing,
            // without throwing.
            var result = new Dictionary<string, string>
            {
                {"Id", usageRecord.id},
                {"Name", usageRecord.name},
                {"Type", usageRecord.type},
                {"SubscriptionId", properties?.subscriptionId},
                {"UsageStartTime", properties?.usageStartTime},
                {"UsageEndTime", properties?.usageEndTime},
                {"ResourceUri", microsoftResources?.resourceUri},
                {"Location", microsoftResources?.location},
                {"Tags", azureTags},
                {"AdditionalInfo", additionalInfo},
                {"OrderNumber", microsoftResources?.orderNumber},
                {"PartNumber", microsoftResources?.partNumber},
                {"Quantity", properties?.quantity.ToString(CultureInfo.InvariantCulture)},
                {"MeterId", properties?.meterId},
                {"MeterName", properties?.meterName},
                {"MeterCategory", properties?.meterCategory},
                {"MeterSubCategory", properties?.meterSubCategory},
                {"Unit", properties?.unit}
            };

            // Expansion runs only when a tags object was present, since azureTags is empty
            // otherwise.
            if (!azureTags.IsNullOrEmpty())
            {
                AddTagsAsAdditionalProperties(microsoftResources.tags, result);
            }

            return result;
        }

        /// <summary>
        /// Each tag becomes "tag_&lt;name&gt;" in lowercase. When two tags differ only in case, the
        /// first one seen is kept and later ones are skipped by the ContainsKey check. A failing
        /// Add is logged, so the record is still mapped.
        /// </summary>
        private static void AddTagsAsAdditionalProperties(Dictionary<string, string> tags,
            Dictionary<string, string> properties)
        {
            foreach (var tag in tags)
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
                        Log.WriteError(LogSourceName, "Exception adding tags in properties: \n" + e);
                    }
                }
            }
        }
    }
}
