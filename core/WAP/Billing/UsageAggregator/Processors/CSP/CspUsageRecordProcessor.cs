/*
 * Pulls Azure utilization for CSP customer subscriptions through CspUsageReader, turns each record
 * into a UsageRecordData and stores it through the billing repository. With no single subscription
 * configured, a work list of customer and subscription pairs is kept as JSON under one state key.
 * Each run takes up to five unfinished entries, reads one batch for each in parallel, and rewrites
 * the list after each entry. The read position of every subscription lives under its own state
 * key, so each subscription resumes where its last batch ended. The list is rebuilt from the
 * repository once no entry is left unfinished.
 */
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.Csp.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common.Lanvitor;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.UsageAggregator.Helpers;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using Microsoft.Store.PartnerCenter.Models.Utilizations;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.CSP
{
    /// <summary>
    /// Aggregator step whose DoProcessing result tells the caller whether unfinished work remains.
    /// </summary>
    sealed class CspUsageRecordProcessor : AggregatorBase
    {
        private readonly CspUsageRecordProcessorSettings _settings;
        private readonly CoreSettings _coreSettings;

        /// <summary>
        /// Prefix of the per-subscription position keys; for subscription id S the key is
        /// "CspUsageRecordProcessor-S".
        /// </summary>
        public static string CspUsageStateName
        {
            get
            {
                return typeof(CspUsageRecordProcessor).Name;
            }
        }

        public static readonly string LogSourceName = "CspUsageProcessor";
        /// <summary>
        /// State key of the JSON work list that every run reads and rewrites.
        /// </summary>
        private const string CspSubscriptionsToProcessState = "CspSubscriptionsToProcessState";
        /// <summary>
        /// Static, so writes of the work list are serialized across all instances in the process,
        /// including the parallel workers of one run.
        /// </summary>
        static readonly object StateLock = new object();

        public CspUsageRecordProcessor(CspUsageRecordProcessorSettings settings, CoreSettings coreSettings, string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _settings = settings;
            _coreSettings = coreSettings;
        }

        internal override async Task<bool> DoProcessing()
        {
            // bool.Parse accepts only "true" or "false", in any letter case; any other value, null
            // included, throws instead of disabling.
            if (!bool.Parse(_settings.Enabled))
            {
                Common.Log.WriteInfo(LogSourceName, "CspUsageProcessor: Disabled in settings file.");
                return await Task.FromResult(false);
            }

            bool isDataFound = false;

            // An empty AzureSubscriptionId selects work-list mode; a set one reads only the
            // configured customer and subscription and keeps no list state.
            if (string.IsNullOrEmpty(_settings.AzureSubscriptionId))
            {
                using (var db = RepoFactory.Create())
                {
                    var subscriptionsToProcess = GetSubscriptionsToProcess(db);

                    // At most five unfinished entries are read per run, concurrently, each worker
                    // reading one batch for its subscription.
                    Parallel.ForEach(
                        subscriptionsToProcess.Where(s => !s.IsProcessed).Take(5), // Take only 5 subscriptions to process them
                        (s, state) =>
                    {
                        if (s != null)
                        {
                            Common.Log.WriteInfo(LogSourceName, "CspUsageProcessor: Started processing Customer Id: {0}, Azure subscription Id: {1}", s.CustomerId, s.SubscriptionId);

                            var isSuccess = GetCspUsageData(s.CustomerId, s.SubscriptionId);

                            // GetCspUsageData returns false when the reader found the window too
                            // recent to query. An entry is therefore marked processed once it has
                            // caught up, and stays unfinished for the next run while batches are
                            // still coming.
                            s.IsProcessed = !isSuccess;

                            // The whole list is reserialized, so each save carries the flags set
                            // so far by every worker.
                            lock (StateLock)
                            {
                                stateManager.SetLastUsageIdDataAsync(CspSubscriptionsToProcessState, JsonConvert.SerializeObject(subscriptionsToProcess), DateTime.UtcNow);
                            }
                        }
                    });

                    // True while any entry still has data to read, which signals the caller that
                    // more work is pending.
                    isDataFound = subscriptionsToProcess.Any(s => !s.IsProcessed);

                }
            }
            else
            {
                Common.Log.WriteInfo(LogSourceName, "CspUsageProcessor: Started processing Customer Id: {0}, Azure subscription Id: {1}", _settings.CustomerId, _settings.AzureSubscriptionId);

                // Here the result is true when a batch was read and false when the window was too
                // recent.
                isDataFound = GetCspUsageData(_settings.CustomerId, _settings.AzureSubscriptionId);
            }

            return await Task.FromResult(isDataFound);
        }

        /// <summary>
        /// Returns the stored list while it still holds an unfinished entry. A refill happens when
        /// the state or its data is missing, when the JSON yields null, or when every entry is
        /// processed.
        /// </summary>
        private List<SubscriptionsToProcessState> GetSubscriptionsToProcess(ISelbeLixBillingRepository db)
        {
            var result = default(List<SubscriptionsToProcessState>);

            var state = stateManager.GetState(CspSubscriptionsToProcessState);
            if (state != null && state.LastUsageIdData != null)
            {
                result = JsonConvert.DeserializeObject<List<SubscriptionsToProcessState>>(state.LastUsageIdData);
            }

            if (result == null || !result.Any(s => !s.IsProcessed))
            {
                result = RefillSubscriptionsToProcess(db);
            }

            return result;
        }

        /// <summary>
        /// Builds a fresh list from every CSP usage-based subscription in the repository, each with
        /// IsProcessed false, and saves it at once so later runs resume from it. db must also
        /// implement ICspRepository or the cast throws.
        /// </summary>
        private List<SubscriptionsToProcessState> RefillSubscriptionsToProcess(ISelbeLixBillingRepository db)
        {
            var subscriptionsToProcess = ((ICspRepository)db).GetAllCspUsageBasedSubscriptions();
            var result = new List<SubscriptionsToProcessState>();
            foreach (CustomerSubscriptions customer in subscriptionsToProcess)
            {
                result.Add(new SubscriptionsToProcessState { CustomerId = customer.CustomerId, SubscriptionId = customer.OfferSubscriptionId });
            }

            lock (StateLock)
            {
                stateManager.SetLastUsageIdData(CspSubscriptionsToProcessState, JsonConvert.SerializeObject(result), DateTime.UtcNow);
            }

            return result;
        }

        /// <summary>
        /// Reads and stores a single batch for one subscription and returns false only when the
        /// reader suspended. A new reader is built and authenticated on every call. All settings
        /// are passed as keys, so the reader's defaults never apply, and a null ResourceUrl,
        /// TenantAuthority or count setting fails its validation.
        /// </summary>
        private bool GetCspUsageData(string customerId, string subscriptionId)
        {
            var reader = new CspUsageReader(new TrisulLogWriter());
            var dict = new Dictionary<string, string>
            {
                { "CustomerId", customerId },
                { "AzureSubscriptionId", subscriptionId },
                { "AadAppId", _settings.AadAppId },
                { "AadUsername", _settings.AadUsername },
                { "AadPassword", _settings.AadPassword },
                { "ResourceUrl", _settings.ResourceUrl },
                { "TenantAuthority", _settings.TenantAuthority },
                { "CommonDomain", _settings.CommonDomain },
                { "NumberOfDaysOfUsage", _settings.NumberOfDaysOfUsage },
                { "NumberOfHoursOfNoUsage", _settings.NumberOfHoursOfNoUsage }
            };

            reader.Initialize(dict);

            // A null position, as on the first read of a subscription, makes the reader start from
            // its default window.
            var lastUsageIdData = stateManager.GetLastUsageIdDataAsync(CspUsageStateName+"-"+ subscriptionId).Result;
            Common.Log.WriteInfo(LogSourceName, $"CspUsageProcessor: CspUsageStateName - {lastUsageIdData} read for customer id {customerId} and azure subscription id {subscriptionId}");

            // Int32.Parse throws on a missing or non-numeric ReadBatchSize.
            var readBatchSize = Int32.Parse(_settings.ReadBatchSize);

            var readSufficient = false;
            var totalRecordsProcessed = 0;

            SourceDataCollection<AzureUtilizationRecord> sourceDataCollection;

            Common.Log.WriteInfo(LogSourceName, $"CspUsageProcessor: Querying for Last Usage Id - {lastUsageIdData}, Batch size {readBatchSize}");
            sourceDataCollection = ReadAndPersist(reader, lastUsageIdData, readBatchSize,customerId, subscriptionId);
            if (sourceDataCollection.Data != null)
            {
                totalRecordsProcessed += sourceDataCollection.Data.Count;
                lastUsageIdData = sourceDataCollection.LastId;
            }

            readSufficient = !sourceDataCollection.IsSuspendProcessing;

            Common.Log.WriteInfo(LogSourceName, $"CspUsageProcessor: Run completed.  {totalRecordsProcessed} records written for customer id {customerId} and azure subscription id {subscriptionId}");

            return readSufficient;
        }

        /// <summary>
        /// Reads one batch and, when it carries data, stores it and moves the position. When Data
        /// is null it returns before any write, so the saved position stays and the same window is
        /// tried next time.
        /// </summary>
        private SourceDataCollection<AzureUtilizationRecord> ReadAndPersist(CspUsageReader reader, string lastUsageIdData, int readBatchSize,string customerId, string subscriptionId)
        {
            var sourceDataCollection = reader.Read(lastUsageIdData, readBatchSize);

            using (var db = RepoFactory.Create())
            {
                if (sourceDataCollection.Data == null)
                {
                    return sourceDataCollection;
                }

                var usageRecords = MapToUsageRecords(sourceDataCollection.Data, subscriptionId);
                // Records are added before the position is saved; if adding throws, the position
                // is unchanged and the same window is read again.
                db.AddUsageRecords(usageRecords);
                // This position save is waited on so a failure surfaces here, and it is stamped with
                // local time rather than UTC.
                stateManager.SetLastUsageIdDataAsync(CspUsageStateName + "-" + subscriptionId, sourceDataCollection.LastId, DateTime.Now).GetAwaiter().GetResult();
                Common.Log.WriteInfo(LogSourceName, $"CspUsageProcessor: CspUsageStateName - {sourceDataCollection.LastId} saved for customer id {customerId} and azure subscription id {subscriptionId}");
            }

            return sourceDataCollection;
        }

        private List<UsageRecordData> MapToUsageRecords(ICollection<AzureUtilizationRecord> azureUtilizationRecords, string subscriptionId)
        {
            var usageRecords = new List<UsageRecordData>();

            usageRecords.AddRange(azureUtilizationRecords.Select(s => MapToUsageRecordData(s, subscriptionId)));

            return usageRecords;
        }

        /// <summary>
        /// Maps one utilization record. The subscription mapping helper is called for every record,
        /// with the same subscription id each time. Start and end keep only the DateTime part of
        /// the record's offset times. Every record gets ExternalRecordId "-1" and IsProcessed
        /// false.
        /// </summary>
        private UsageRecordData MapToUsageRecordData(AzureUtilizationRecord azureUtilization, string subscriptionId)
        {
            SubscriptionMappingHelper.AddExternalSubscriptionId(subscriptionId, RepoFactory);

            var result = new UsageRecordData
            {
                SubscriptionId = subscriptionId,
                ExternalRecordId = "-1",
                ProviderName = "selbelix-csp",
                ServiceType = "CSPUsage",
                Properties = GetCspUsageRecordProperties(azureUtilization),
                Resources = GetCspUsageRecordResources(azureUtilization),
                StartTime = azureUtilization.UsageStartTime.DateTime,
                EndTime = azureUtilization.UsageEndTime.DateTime,
                CreatedTime = DateTime.UtcNow,
                IsProcessed = false,
                UsageSourceString = UsageSourceEnum.CSPUsage.ToString()
            };
            return result;
        }

        /// <summary>
        /// Holds a single entry: the upper-cased resource id mapped to the quantity in invariant
        /// culture. For id "abc" and quantity 2.5 this gives {"ABC": "2.5"}.
        /// </summary>
        private Dictionary<string, string> GetCspUsageRecordResources(AzureUtilizationRecord azureUtilization)
        {
            if (azureUtilization == null)
                return null;

            var result = new Dictionary<string, string>()
                {
                    { azureUtilization.Resource.Id.ToUpper(), (azureUtilization.Quantity).ToString(CultureInfo.InvariantCulture)}
                };

            return result;
        }

        /// <summary>
        /// Flattens a record into string properties. Tags and info fields are stored as JSON text,
        /// or as an empty string when absent, and missing instance data or resource leaves null
        /// values under their keys.
        /// </summary>
        private IDictionary<string, string> GetCspUsageRecordProperties(AzureUtilizationRecord azureUtilization)
        {
            if (azureUtilization == null)
                return null;

            var azureInstanceData = azureUtilization.InstanceData;
            var azureResource = azureUtilization.Resource;

            var tags = azureInstanceData?.Tags != null ? JsonConvert.SerializeObject(azureInstanceData.Tags) : string.Empty;
            var infoFields = azureUtilization.InfoFields != null ? JsonConvert.SerializeObject(azureUtilization.InfoFields) : string.Empty;
            var result = new Dictionary<string, string>
                {
                    { "infoFields", infoFields },
                    { "location", azureInstanceData?.Location },
                    { "orderNumber", azureInstanceData?.OrderNumber },
                    { "partNumber", azureInstanceData?.PartNumber },
                    { "resourceUri", azureInstanceData?.ResourceUri.ToString() },
                    { "tags", tags },
                    { "quantity", (azureUtilization.Quantity).ToString(CultureInfo.InvariantCulture) },
                    { "resourceCategory", azureResource?.Category },
                    { "resourceId", azureResource?.Id },
                    { "resourceName", azureResource?.Name },
                    { "resourceRegion", azureResource?.Region },
                    { "resourceSubcategory", azureResource?.Subcategory },
                    { "unit", azureUtilization.Unit },
                    { "usageStartTime", azureUtilization.UsageStartTime.ToString() },
                    { "usageEndTime", azureUtilization.UsageEndTime.ToString() }
                };

            // Tags are also copied one by one as separate properties, only when they were
            // serialized above.
            if (!string.IsNullOrEmpty(tags))
            {
                AddTagsAsAdditionalProperties(azureInstanceData?.Tags, result);
            }

            return result;
        }

        /// <summary>
        /// Adds each tag as "tag_" plus its key, lower-cased, so tag Env=prod becomes tag_env=prod.
        /// A name already present is skipped, so among keys differing only in case the first one
        /// seen wins. A failed add is logged and the loop continues.
        /// </summary>
        private static void AddTagsAsAdditionalProperties(IDictionary<string, string> tags, Dictionary<string, string> properties)
        {
            foreach (var keyPair in tags)
            {
                var tagName = "tag_" + keyPair.Key;
                tagName = tagName.ToLower();

                if (!properties.ContainsKey(tagName))
                {
                    try
                    {
                        properties.Add(tagName, keyPair.Value);
                    }
                    catch (Exception ex)
                    {
                        Common.Log.WriteError(LogSourceName, $"Exception adding tags in properties: \n{ex}");
                    }
                }
            }
        }
    }
}
