/*
 * Turns a batch of raw usage records into hourly billing records that are held in memory for that
 * batch only. Records are walked in EventId order. Each resource reading is priced through its
 * subscription's pricing profile and expanded by HourlyRecordsGenerator, and an hourly record that
 * matches one already produced is merged into it rather than added. A record with no ResourceCount
 * reading gets a made-up reading of 1 unless it comes from service management. Nothing is stored
 * here: the list is returned in the result, and timings are logged at debug level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;

namespace SelbeLix.WAP.Billing.UsageAggregator.RawUsage
{
    class RawUsageProcessor : IBillingUsageProcessor 
    {
        public static readonly string LogSourceName = "RawUsageProcessor";
        readonly ISelbeLixBillingRepositoryFactory _repoFactory;
        /// <summary>
        /// This field is shared by every call and reset at the start of each
        /// ProcessUsageRecordsAsync, so the logged timings cover only the latest batch. It is also
        /// passed down to the generator and the lookup.
        /// </summary>
        readonly Stopwatches watches = new Stopwatches();
        HourlyRecordsGenerator Generator { get; set; }
        /// <summary>
        /// The cache is fetched from AggregatorAgentContext on each access rather than kept in a
        /// field.
        /// </summary>
        private MeteredResourcePriceCache PriceCache { get { return AggregatorAgentContext.GetPriceCache(_repoFactory); } }

        private SubscriptionMappingCache SubscriptionMappingCacheData
        {
            get { return AggregatorAgentContext.GetSubscriptionMappingCache(_repoFactory); }
        }

        /// <summary>
        /// Chooses which context lookup gives a subscription's pricing profile id in
        /// ProcessMeteredResource.
        /// </summary>
        private readonly bool _isWapDeployment;

        public RawUsageProcessor(ISelbeLixBillingRepositoryFactory repoFactory, bool isWapDeployment = true)
        {
            _repoFactory = repoFactory;
            _isWapDeployment = isWapDeployment;
            Generator = new HourlyRecordsGenerator();
        }
        public Task<IBillingUsageProcessorResult> ProcessUsageRecordsAsync(UsageRecordList records)
        {
            watches.ResetAll();
            watches.Start("Total");
            var hourlyRecordsGenerated = new List<IBillingHourlyRecord>();

            // EventId order decides which record merges into which, and so which
            // IsReadyForProcessing value ends up on a merged hourly record.
            foreach (var record in records.OrderBy(r => r.EventId))
            {
                var mappingCache = SubscriptionMappingCacheData;
                // Hourly records are keyed by this mapped id, not by the raw record's own
                // subscription id.
                var registeredSubscriptionId = SubscriptionMappingCache.GetMappedRegisterdSubscriptionId(record.SubscriptionId);
                foreach (var resource in record.Resources)
                {
                    ProcessMeteredResource(resource.Key, resource.Value, record, hourlyRecordsGenerated, registeredSubscriptionId);
                }

                // Example: a record from any source other than ServiceManagement, with readings
                // for two other resources, also yields ResourceCount "1". The name check ignores
                // letter case.
                if ((record.Resources.Any(r => r.Key.Equals("ResourceCount", StringComparison.OrdinalIgnoreCase)) == false))
                {
                    if (record.UsageSourceString != UsageSourceEnum.ServiceManagement.ToString())
                    {
                        ProcessMeteredResource("ResourceCount", "1", record, hourlyRecordsGenerated, registeredSubscriptionId);
                    }
                }
            }

            watches.Stop("Total");

            // The statistics are built only when the log level is at or below Debug. They begin
            // "RawUsageProcessor statistics: Processed 10 records", then give the hourly count and
            // one line per stopwatch.
            if (Log.LogLevel <= LogLevelEnum.Debug)
            {
                var timeStatistics = watches.GetLog();


                string records_statistics = string.Format("{0} statistics: Processed {1} records\nHourly Records Generated: {2}\n", LogSourceName, records.Count, hourlyRecordsGenerated.Count);
                records_statistics += string.Join("\n", timeStatistics);
                Log.WriteDebug(LogSourceName, records_statistics);
            }

            return  Task.FromResult<IBillingUsageProcessorResult>(new BillingUsageProcessorResult {HourlyRecords = hourlyRecordsGenerated });
        }

        /// <summary>
        /// Prices one resource reading and folds its hourly records into hourlyRecordsGenerated. A
        /// pricing profile id of zero or less, missing pricing, or pricing with collection disabled
        /// drops the reading. Only the missing-pricing case logs a warning, and only in debug
        /// builds.
        /// </summary>
        void ProcessMeteredResource(string resourceName, string resourceValue, UsageRecord rawRecordIn, List<IBillingHourlyRecord> hourlyRecordsGenerated, string registeredSubscriptionId)
        {
            var pricingProfileId = -1;
            if (_isWapDeployment)
            {
                pricingProfileId = AggregatorAgentContext.GetContext(_repoFactory).GetSubscriptionPricingProfileId(registeredSubscriptionId);
            }
            else {
                pricingProfileId = AggregatorAgentContext.GetContext(_repoFactory).GetPricingProfileIdForSubscription(registeredSubscriptionId);
            }

            if (pricingProfileId <= 0)
            {
                return;
            }

            var mappingData = new MappingProfileHelper(_repoFactory).GetMappedPricing(pricingProfileId, PriceCache, resourceName, rawRecordIn);


            var matchedPricingData = mappingData.PricingData;
            try
            {
                if (matchedPricingData?.Pricing == null || matchedPricingData.Pricing.IsCollectionEnabled == false)
                {
                    if (BillingBuildConfigurationHelper.IsDebug())
                        Log.WriteWarning(LogSourceName, "No matching MRP was found for Resource: " + resourceName + ". Raw Usage Id: " + rawRecordIn.EventId);
                    return;
                }
            }
            catch (Exception)
            {
            }

            var mrp = matchedPricingData.Pricing;
            if (BillingBuildConfigurationHelper.IsDebug())
                Log.WriteWarning(LogSourceName, "MRP Mapped ID: " + mrp.Id + ".Pricing Profile ID: " + mrp.PricingProfileId);
            

            var propertyMaps = matchedPricingData.CollectedProperties;
            var pricingTrackString = mappingData.PricingProfileTrackString;
            var hourlyData = Generator.GetHourlyRecords(registeredSubscriptionId, resourceName, resourceValue, rawRecordIn.UsageSourceString, mrp, pricingTrackString, rawRecordIn, propertyMaps, watches, _repoFactory);
            foreach (var newData in hourlyData)
            {
                var existingData = GetBillingHourlyLocalData(registeredSubscriptionId, hourlyRecordsGenerated, rawRecordIn, resourceName, newData.StartTime, newData, watches);
                if (existingData == null)
                {
                    hourlyRecordsGenerated.Add(newData);
                    continue;
                }
                // A duplicate ResourceCount record is thrown away, and the existing one keeps its
                // first values; other resources are summed. Example: Units 2 then 3 for the same
                // hour and key give Units 5, and the cost is recomputed from 5 by CalculateCost
                // rather than by adding the two costs.
                if (existingData.MeteredResourceName.Equals("ResourceCount", StringComparison.OrdinalIgnoreCase) == false)
                {
                    existingData.Count += newData.Count;
                    existingData.Units += newData.Units;
                    existingData.AggregatedUnits += newData.AggregatedUnits;
                    // The later reading's flag overwrites the earlier one's.
                    existingData.IsReadyForProcessing = newData.IsReadyForProcessing;

                    var cost = MeteredResourcePriceCache.CalculateCost(mrp, existingData.Units, newData.PricingProfileHierarchy, newData.MarkupPercent);
                    existingData.Cost = cost;
                }
            }
        }

        /// <summary>
        /// Scans the batch in order for a record with the same hour start, mapped subscription,
        /// pricing data id, provider, service type, resource name, resource id and properties JSON.
        /// The JSON is compared as an exact string, and null is returned when nothing matches.
        /// </summary>
        static IBillingHourlyRecord GetBillingHourlyLocalData(string registeredSubscriptionId, IEnumerable<IBillingHourlyRecord> hourlyData, UsageRecord record, string resourceName, DateTime recordStartDate, BillingHourlyData newData, Stopwatches watches)
        {
            watches.Start("GetBillingHourlyLocalData");
            var hourlyRecord = hourlyData.FirstOrDefault(d => d.StartTime == recordStartDate &&
                              d.SubscriptionId == registeredSubscriptionId &&
                              d.MeteredResourcePricingDataId == newData.MeteredResourcePricingDataId &&
                              d.ProviderName == record.ProviderName &&
                              d.ServiceType == record.ServiceType &&
                              d.MeteredResourceName == resourceName &&
                              d.ResourceId == record.ResourceId &&
                              d.PropertiesJson == newData.PropertiesJson);
            watches.Stop("GetBillingHourlyLocalData");
            return hourlyRecord;
        }

        /// <summary>
        /// No setup is needed, so this returns a task that is already complete.
        /// </summary>
        public Task InitializeAsync()
        {
            return Task.FromResult(true);
        }
    }
}
