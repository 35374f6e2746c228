/*
 * Finds the price entry for a usage record's resource. It first looks the entry up under the
 * subscription's pricing profile in the price cache. If that fails, it walks the profile's base
 * profiles depth-first. GetMappedPricing tries the starting profile, then each base through the
 * recursive GetHierarchicalMappedPricing, and returns the first result whose Pricing is non-null.
 * The ids visited travel with the result in PricingHierarchyData, and PricingProfileTrackString
 * renders them for logs.
 */
using System.Collections.Generic;
using System.Linq;

using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    public class MappingProfileHelper
    {
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;
        public MappingProfileHelper(ISelbeLixBillingRepositoryFactory repoFactory)
        {
            _repoFactory = repoFactory;
        }

        public PricingHierarchyData GetMappedPricing(int pricingProfileId, MeteredResourcePriceCache priceCache, string resourceName, SelbeLix.Billing.Contracts.UsageRecord rawRecordIn)
        {
            // This repository serves only the base-profile lookup; each recursion level opens its
            // own, so a deep chain holds several open at once.
            using (var repo = _repoFactory.Create())
            {
                MatchedPricingData data = new MatchedPricingData();
                List<int> PricingProfileHierarchy = new List<int>();

                // The null-conditional covers both a cache miss (null data) and a match result
                // that carries no Pricing.
                data = GetPricingData(pricingProfileId, priceCache, resourceName, rawRecordIn);
                if (data?.Pricing != null)
                {
                    PricingProfileHierarchy.Add(pricingProfileId);
                    return new PricingHierarchyData()
                    {
                        PricingData = data,
                        PricingProfileHierarchy = PricingProfileHierarchy
                    };
                }

                // Use base mapping profile of this profile

                var basePricingMappingProfileIdList = repo.GetBaseProfileMappingsForId(pricingProfileId);
                if (!basePricingMappingProfileIdList.IsNullOrEmpty())
                {
                    // Bases are tried in list order. The trail is rebuilt for each base so a
                    // failed branch does not leak into the next one. For profile 5 with bases 7
                    // and 9, if 7 finds nothing, the next trail starts again as 5,9.
                    foreach (var basePricingMappingProfileId in basePricingMappingProfileIdList)
                    {
                        // For the hierarchy log
                        PricingProfileHierarchy = new List<int>();
                        PricingProfileHierarchy.Add(pricingProfileId);
                        PricingProfileHierarchy.Add(basePricingMappingProfileId);

                        var pricingHierarchyData = GetHierarchicalMappedPricing(basePricingMappingProfileId, priceCache, PricingProfileHierarchy, resourceName, rawRecordIn);
                        if (pricingHierarchyData.PricingData?.Pricing != null)
                        {
                            return pricingHierarchyData;
                        }                       
                    }
                }
                // With no match, data is the starting profile's own null or unpriced result. The
                // trail is empty when there are no bases; otherwise it is the one left by the last
                // branch tried.
                return new PricingHierarchyData()
                {
                    PricingData = data,
                    PricingProfileHierarchy = PricingProfileHierarchy
                };
            }
        }

        /// <summary>
        /// The caller's list is appended to, not copied, so one branch records every id it visits,
        /// dead ends included. If base 7 has bases 8 and 10, and only 10 matches, the trail is
        /// 5,7,8,10. The recursion keeps no visited set, so it ends only if the base mappings
        /// contain no cycle.
        /// </summary>
        private PricingHierarchyData GetHierarchicalMappedPricing(int pricingProfileId, MeteredResourcePriceCache priceCache, List<int> PricingProfileHierarchy, string resourceName, SelbeLix.Billing.Contracts.UsageRecord rawRecordIn)
        {
            using (var repo = _repoFactory.Create())
            {
                MatchedPricingData data = new MatchedPricingData();
               
                data = GetPricingData(pricingProfileId, priceCache, resourceName, rawRecordIn);
                if (data?.Pricing != null)
                {                  
                    return new PricingHierarchyData()
                    {
                        PricingData = data,
                        PricingProfileHierarchy = PricingProfileHierarchy
                    };
                }

                // Use base mapping profile of this profile

                var basePricingMappingProfileIdList = repo.GetBaseProfileMappingsForId(pricingProfileId);
                if (!basePricingMappingProfileIdList.IsNullOrEmpty())
                {
                    foreach (var basePricingMappingProfileId in basePricingMappingProfileIdList)
                    {
                        // For the hierarchy log
                        PricingProfileHierarchy.Add(basePricingMappingProfileId);
                        var pricingHierarchyData = GetHierarchicalMappedPricing(basePricingMappingProfileId, priceCache, PricingProfileHierarchy, resourceName, rawRecordIn);

                        if (pricingHierarchyData.PricingData?.Pricing != null)
                        {
                            return pricingHierarchyData;
                        }                        
                    }
                }
                // Returning the unpriced data lets the caller see a non-null PricingHierarchyData
                // whose Pricing is null and move on to its next base.
                return new PricingHierarchyData()
                {
                    PricingData = data,
                    PricingProfileHierarchy = PricingProfileHierarchy
                };
            }
        }

        private MatchedPricingData GetPricingData(int pricingProfileId, MeteredResourcePriceCache priceCache, string resourceName, SelbeLix.Billing.Contracts.UsageRecord rawRecordIn)
        {
            List<IMeteredResourcePricingData> prices;
       
            // The key combines profile, provider, service type and resource name with the fixed
            // last part "default"; the same key shape is used when the cache is filled.
            MeteredResourcePriceCacheItemKey key = new MeteredResourcePriceCacheItemKey(pricingProfileId, rawRecordIn.ProviderName, rawRecordIn.ServiceType, resourceName, "default");
            // A miss returns null, and the warning is written only in debug builds.
            if (!priceCache.ContainsKey(key))
            {
                // Log no matching pricing
                if (BillingBuildConfigurationHelper.IsDebug())
                {
                    Log.WriteWarning("RawUsageProcessor", $"No matching MRP list was found for Resource: {resourceName}. Raw Usage Id: {rawRecordIn.EventId}");
                }         
                return null;
            }
            else
            {
                prices = priceCache[key];
                // All entries stored under the key go to PricingDataMatchFinder, and its choice is
                // returned unchanged.
                PricingDataMatchFinder finder = new PricingDataMatchFinder(rawRecordIn, rawRecordIn.SubscriptionId, _repoFactory);

                MatchedPricingData data = finder.FindMatch(resourceName, rawRecordIn, prices);

                return data;
            }
        }
    }

    public class PricingHierarchyData
    {
        public MatchedPricingData PricingData { get; set; }

        public List<int> PricingProfileHierarchy { get; set; }

        /// <summary>
        /// Ids are joined with commas, so a trail of 5, 7 and 8 gives "5,7,8".
        /// </summary>
        public string PricingProfileTrackString
        {
            get
            {
                return string.Join(",",PricingProfileHierarchy.Select(n => n.ToString()).ToArray());
            }
        }

        public PricingHierarchyData()
        {
            PricingProfileHierarchy = new List<int>();
        }
    }

    /// <summary>
    /// The setters are private, so Pricing and CollectedProperties are set only by the two-argument
    /// constructor; the parameterless one leaves both null.
    /// </summary>
    public class MatchedPricingData
    {
        /// <summary>
        /// The pricing for this given instance
        /// </summary>
        public Common.Contracts.IMeteredResourcePricingData Pricing { get; private set; }

        /// <summary>
        /// A set of custom properties collected from the usage record and may be used in unit price calculator formulas
        /// via the "Properties" property.
        /// </summary>
        public Dictionary<string, string> CollectedProperties { get; private set; }
        public MatchedPricingData()
        {

        }
        public MatchedPricingData(IMeteredResourcePricingData pricing, Dictionary<string, string> collectedProperties)
        {
            this.Pricing = pricing;
            this.CollectedProperties = collectedProperties;
        }
    }
}
