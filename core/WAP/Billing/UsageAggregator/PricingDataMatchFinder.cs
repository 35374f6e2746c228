using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Pricing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    /// <summary>
    /// Matches one usage record against a pricing table for one subscription; RawRecordIn supplies
    /// the event id for errors and the record for condition evaluation.
    /// </summary>
    class PricingDataMatchFinder
    {
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;

        private string SubscriptionId { get; set; }

        public UsageRecord RawRecordIn { get; set; } 

        public PricingDataMatchFinder(UsageRecord rawRecordIn, string subscriptionId, ISelbeLixBillingRepositoryFactory repoFactory)
        {
            RawRecordIn = rawRecordIn;
            SubscriptionId = subscriptionId;
            _repoFactory = repoFactory;
        }

        public readonly static string LogSourceName = "PricingDataMatchFinder";

        /// <summary>
        /// A pricing entry matches when its date range covers the record, its filter properties fit
        /// and its conditions hold. Several matches log a warning and the first in table order
        /// wins, so table order decides the price. With no match the result carries a null pricing
        /// entry and an empty property set.
        /// </summary>
        public MatchedPricingData FindMatch(string resourceName,
            UsageRecord record, List<IMeteredResourcePricingData> pricingTable)
        {
            // All matched pricing data which can be applicable to the current UsageRecord
            List<IMeteredResourcePricingData> mrps = new List<IMeteredResourcePricingData>();

            // Just to see which metered resource pricing definition is getting wrongly matched
            foreach (var mrp in pricingTable)
            {
                // The date check runs first, so filter properties are only checked, and the record
                // only changed, for entries valid in the record's period.
                if (IsValidMeteredResourcePricing(mrp, record) && 
                    HasMatchingProperties(record.Properties, mrp) &&
                    HasMatchingResourceConditions(mrp))
                {
                    if (!string.IsNullOrWhiteSpace(mrp.ConditionsExpression))
                    {
                        Log.WriteDebug(LogSourceName, "Resource '{0}' matched with MRP Id: {1}.\nCondition: {2}\nSubscription Id: {3}", resourceName, mrp.Id, mrp.ConditionsExpression, SubscriptionId);
                    }

                    mrps.Add(mrp);
                }
            }


            if (mrps.Count > 1)
            {
                string msg = "More than one MRPricing matched for Resource '{0}'. Matches Count: {1}.\nSubscription Id: {2}\nWill use the first on list.";
                Log.WriteWarning(LogSourceName, msg, resourceName, mrps.Count, SubscriptionId);
            }

            var mr = mrps.FirstOrDefault();

            var properties = CollectProperties(mr, record.Properties);

            return new MatchedPricingData(mr, properties);
        }

        /// <summary>
        /// Mutates recordProperties: a missing key starting with "X-" is added with the value
        /// "Unknown", so later entries and CollectProperties see it too.
        /// </summary>
        bool HasMatchingProperties(IDictionary<string, string> recordProperties, IMeteredResourcePricingData mrp)
        {
            if (mrp.FilterProperties == null)
            {
                return true;
            }

            foreach (KeyValuePair<string, string> meteredResourceProperty in mrp.FilterProperties)
            {
                // Case like IfXBoundUsageFilter == "*" is evaluating as true since Filter Property do not manadate
                // Record Properties contains IfXBoundUsageFilter
                // Example: "MeteringUsage" provider record contains IfXBoundUsageFilter, however "WAP" provider record might not contains IfXBoundUsageFilter
                // In tabular record Filter Property = "*" means Record Property can or can not have it, right!. 
                if (meteredResourceProperty.Value == "*")
                {
                    continue;
                }

                if (!recordProperties.ContainsKey(meteredResourceProperty.Key))
                {
                    // Here we fix the XBoundUsageFilter case which will be mostly wild card
                    if(meteredResourceProperty.Key.StartsWith("X-", StringComparison.OrdinalIgnoreCase))
                    {
                        recordProperties.Add(meteredResourceProperty.Key, "Unknown");
                    }
                    else
                    {
                        // A missing non-"X-" filter key throws instead of returning false, which
                        // aborts matching for the whole table.
                        throw new Exception(string.Format("FATAL: All usage processing stopped. Expected Filter Property not found in the Usage Record.\nDetails:\nFilter Property: {0}\nUsage Record with EventId: {1}\nPricing Profile Id: {2}\nMetered Resource Pricing Id: {3}\nMetered Resource Pricing Name: {4}",
                            meteredResourceProperty.Key, RawRecordIn.EventId, mrp.PricingProfileId, mrp.Id, mrp.MeteredResourceName));
                    }
                }

                var recordPropertyValue = recordProperties[meteredResourceProperty.Key];
                var mrpPropertyValue = meteredResourceProperty.Value;

                // A wildcard value must match the whole record value; filter properties after it
                // are still checked.
                if (mrpPropertyValue.Contains("*"))
                {
                    // Just handle prefix, suffix, {smt}*{smt}
                    Regex rx = new Regex("^" + Regex.Escape(mrpPropertyValue).Replace(@"\*", ".*") + "$");
                    if (!rx.IsMatch(recordPropertyValue))
                    {
                        return false;
                    }
                    continue;
                }


                // Comparison is ordinal and case-sensitive.
                if (recordPropertyValue != mrpPropertyValue)
                {
                    // One of the MRP PropertyValue is not same as RecordProperty, so MRP can not be one possible pricing model
                    return false;
                }
            }

            // Came here means all requirements has matched and so mrp can be a pricing model
            return true;
        }

        bool HasMatchingResourceConditions(IMeteredResourcePricingData mrp)
        {
            var condition = mrp.ConditionsExpression;
            if (string.IsNullOrWhiteSpace(condition))
            {
                // No conditional expression present!
                return true;
            }

            PricingCustomFormulaCalculator formulaCalculator = new PricingCustomFormulaCalculator();
            var conditionVariables = formulaCalculator.ParseExpression(condition, mrp);

            return PricingCustomFormulaCalculator.EvaluateCondition(conditionVariables, mrp, RawRecordIn);
        }

        /// <summary>
        /// Both ends are inclusive. The whole usage period must lie inside the effective range; a
        /// record that straddles a boundary matches no entry.
        /// </summary>
        bool IsValidMeteredResourcePricing(IMeteredResourcePricingData mrp, UsageRecord record)
        {
            DateTime usageStartTime = record.StartTime;
            DateTime usageEndTime = record.EndTime;

            return mrp.EffectiveStartDate <= usageStartTime && mrp.EffectiveEndDate >= usageEndTime;
        }

        /// <summary>
        /// Returns an empty dictionary when nothing matched. Keys are those of the entry's filter
        /// properties plus, if enabled, every "tag_" property of the record.
        /// </summary>
        Dictionary<string, string> CollectProperties(IMeteredResourcePricingData mrp, IDictionary<string, string> incomingProperties)
        {
            // To solve later Aggregation per resource
            Dictionary<string, string> matchedMrpProperties = new Dictionary<string, string>();

            if (mrp == null || mrp.FilterProperties == null)
            {
                return matchedMrpProperties;
            }

            foreach (KeyValuePair<string, string> meteredResourceProperty in mrp.FilterProperties)
            {
                if(meteredResourceProperty.Value == "*")
                {
                    // If we have a * match property MRP property, we need to find how to put it into record
                    if(incomingProperties.ContainsKey(meteredResourceProperty.Key))
                    {
                        // Only an exact "*" takes the record's value; partial wildcards such as
                        // "vm*" go to the exact-equality branch.
                        matchedMrpProperties.Add(meteredResourceProperty.Key,
                            incomingProperties[meteredResourceProperty.Key]);
                    }
                    else
                    {
                        Log.WriteWarning(LogSourceName, $"Incoming properties from Raw Usage Records does not include '{meteredResourceProperty.Key}' with Value *. Matching MRP Id: {mrp.Id}");
                    }
                    
                }
                else
                {
                    // Found * match property of MRP where Value is not *
                    // Check if the recordProperpty is same then include to matched property
                    if (!incomingProperties.ContainsKey(meteredResourceProperty.Key))
                    {
                        // This should not have happend
                        throw new ApplicationException("This should not have happened");
                    }

                    // A partial wildcard like "vm*" was already accepted by matching, so it
                    // takes the record's value.
                    if (incomingProperties[meteredResourceProperty.Key] == meteredResourceProperty.Value ||
                        meteredResourceProperty.Value.Contains("*"))
                    {
                        // IncomingProperties has * match propert as well as MRP matching property
                        // Let's resolve into matchedMrpProperties
                        matchedMrpProperties.Add(meteredResourceProperty.Key,
                            incomingProperties[meteredResourceProperty.Key]);
                    }
                    else
                    {
                        // This should not have happend
                        throw new ApplicationException("This should not have happened");
                    }

                }
            }

            // The setting is read from the repository on every call, so one context is opened per
            // matched record.
            using (var ctx = _repoFactory.Create())
            {
                var setting = ctx.GetAppSetting("MiscSettings", "IncludeTagProperterties");
                if (setting != null && setting.Value.TryParseBool(false))
                {
                    foreach (var incomingProperty in incomingProperties)
                    {
                        if (incomingProperty.Key.StartsWith("tag_", StringComparison.OrdinalIgnoreCase))
                        {
                            // A filter property named with "tag_" is already present with the
                            // same value.
                            matchedMrpProperties[incomingProperty.Key] = incomingProperty.Value;
                        }
                    }
                }
            }

            return matchedMrpProperties;
        }
    }
}
