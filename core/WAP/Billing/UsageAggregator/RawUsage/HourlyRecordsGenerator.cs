/*
 * Turns one usage record into hourly billing rows ready for merging. GetHourlyRecords widens the
 * record's span to whole hours and computes its metered value. For CountAndDuration pricing it
 * then emits a cost row and a count row for a single hour. For other types, ProcessTimeRange walks
 * each hour of the span and splits the value by the minutes that fall in it. GetNewHourlyData
 * builds each row, applying the unit multiplier unless the pricing has a custom formula, and
 * prices it with the hierarchy's base markup.
 */
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.UsageAggregator.RawUsage
{
    internal class HourlyRecordsGenerator
    {
        public static readonly string LogSourceName = "HourlyRecordsGenerator";

        public List<BillingHourlyData> GetHourlyRecords(string registeredSubscriptionId, string resourceName, string resourceValueStr, string usageSource, IMeteredResourcePricingData pricing,
            string pricingHierarchy, UsageRecord record, Dictionary<string, string> collectedProperties, Stopwatches watches, ISelbeLixBillingRepositoryFactory _repoFactory)
        {
            var recordStartHour = record.StartTime.GetDateTimeAtThisHour();
            var recordEndHour = record.EndTime.GetDateTimeAtThisHour();
            // If the end's hour mark falls before the end time, the range end moves to the next
            // hour so a partial final hour is still covered; if the helper gives 12:00 for 12:30,
            // a record ending at 12:30 gets a range end of 13:00.
            if (recordEndHour < record.EndTime)
            {
                recordEndHour = recordEndHour.GetDateTimeAtNextHour();
            }

            var resourceValue = MeteredResourceValueCalculator.CalculateValueForMeteredResource(
                resourceName, resourceValueStr, pricing, record, watches);


            // CountAndDuration skips the per-hour split: both rows cover the one hour starting at
            // recordEndHour, the first carrying the full value and the second, named with a -Count
            // suffix, carrying 1 before any unit multiplier.
            if (pricing.RecordType == RawUsageRecordTypeEnum.CountAndDuration)
            {
                var result = new List<BillingHourlyData>();
                var costRecord = GetNewHourlyData(registeredSubscriptionId, resourceName, usageSource, pricing, pricingHierarchy, record, collectedProperties, recordEndHour, recordEndHour.GetDateTimeAtNextHour(), resourceValue, watches, _repoFactory);
                result.Add(costRecord);

                var countRecord = GetNewHourlyData(registeredSubscriptionId, resourceName + "-Count", usageSource, pricing, pricingHierarchy, record, collectedProperties, recordEndHour, recordEndHour.GetDateTimeAtNextHour(), 1, watches, _repoFactory);
                result.Add(countRecord);
                return result;
            }

            return ProcessTimeRange(registeredSubscriptionId, resourceName, usageSource,
                pricing, pricingHierarchy, record, collectedProperties, recordStartHour, recordEndHour, resourceValue, watches, _repoFactory);
        }

        /// <summary>
        /// Returns one row per hour in which the record has a positive value; record types other
        /// than CountInHour and LeftOver throw once the range holds at least one hour.
        /// </summary>
        private static List<BillingHourlyData> ProcessTimeRange(string registeredSubscriptionId, string resourceName, string usageSource, IMeteredResourcePricingData pricing, string pricingHierarchy, UsageRecord record, Dictionary<string, string> collectedProperties, DateTime recordStartHour, DateTime recordEndHour, double resourceValue, Stopwatches watches, ISelbeLixBillingRepositoryFactory _repoFactory)
        {
            var result = new List<BillingHourlyData>();
            // A record whose start equals its end gives zero here; the LeftOver split then puts
            // the whole value in its single hour.
            var totalMinsInRecord = (record.EndTime - record.StartTime).TotalMinutes;
            for (var hour = recordStartHour; hour < recordEndHour; hour = hour.GetDateTimeAtNextHour())
            {
                double hourlyResourceValue = 0;

                var nextHour = hour.GetDateTimeAtNextHour();

                // Clamping to the record's own bounds gives the minutes actually used in this
                // hour, e.g. 40 for the 10:00 hour of a record starting at 10:20.
                var startTimeInHour = DateTimeExtensions.Max(hour, record.StartTime);
                var endTimeInHour = DateTimeExtensions.Min(nextHour, record.EndTime);
                var minsInThisHourRange = (endTimeInHour - startTimeInHour).TotalMinutes;

                // An hour counts as ready only when the record runs to its end, so a record ending
                // at 12:30 leaves its 12:00 row not ready; only CountInHour applies this flag.
                bool isReadyForProcessing = endTimeInHour == nextHour;

                switch (pricing.RecordType)
                {
                    case RawUsageRecordTypeEnum.CountInHour:
                        // A zero or negative value gives no row here, and because the value is the
                        // same for every hour, no rows at all for the record.
                        if (resourceValue <= 0) continue;

                        // The value is treated as a rate per 60 minutes: a value of 6 gives 4 for
                        // 40 minutes, 6 for a full hour and 3 for 30 minutes.
                        hourlyResourceValue = resourceValue / 60 * minsInThisHourRange;

                        var newHourlyData = GetNewHourlyData(registeredSubscriptionId, resourceName, usageSource,
                            pricing, pricingHierarchy, record, collectedProperties, hour, nextHour,
                            hourlyResourceValue, watches, _repoFactory);
                        newHourlyData.IsReadyForProcessing = isReadyForProcessing;
                        result.Add(newHourlyData);
                        break;
                    case RawUsageRecordTypeEnum.LeftOver:
                        if (resourceValue <= 0) continue;
                        // The value is spread by each hour's share of the record's minutes: 13
                        // over 10:20 to 12:30 (130 minutes) gives 4, 6 and 3, which sum back to
                        // 13.
                        hourlyResourceValue = totalMinsInRecord > 0 ? resourceValue / totalMinsInRecord * minsInThisHourRange : resourceValue;

                        var newHourlyLeftOverData = GetNewHourlyData(registeredSubscriptionId, resourceName, usageSource,
                            pricing, pricingHierarchy, record, collectedProperties, hour, nextHour,
                            hourlyResourceValue, watches, _repoFactory);
                        result.Add(newHourlyLeftOverData);
                        break;
                    default:
                        throw new InvalidOperationException("Invalid RawUsageRecordType: " + pricing.RecordType.ToString());
                }
            }

            return result;
        }

        /// <summary>
        /// Units holds the value after the unit multiplier and AggregatedUnits the value before it;
        /// with a custom formula the two are equal. Each row starts with Count 1 and marked ready,
        /// which ProcessTimeRange overrides for CountInHour.
        /// </summary>
        private static BillingHourlyData GetNewHourlyData(string registeredSubscriptionId, string resourceName, string usageSource, IMeteredResourcePricingData pricing, string pricingHierarchy, UsageRecord record, Dictionary<string, string> collectedProperties, DateTime startHour, DateTime endHour, double hourlyResourceValue, Stopwatches watches, ISelbeLixBillingRepositoryFactory _repoFactory)
        {
            var valueToUse = hourlyResourceValue;
            if (pricing.CustomFormulaParsed == null)
            {
                watches.Start("UnitMultiplierCalc");
                var unitMultiplier = UnitMultiplierCalculator.ComputeUnitMultiplier(pricing.UnitMultiplierFormulaParsed, pricing, record);
                watches.Stop("UnitMultiplierCalc");
                valueToUse = hourlyResourceValue * unitMultiplier;
            }

            // The same markup prices the row and is stored on it as MarkupPercent.
            var markup = BaseMarkupPercent.GetBaseMarkup(pricingHierarchy, _repoFactory);
            var cost = MeteredResourcePriceCache.CalculateCost(pricing, valueToUse, pricingHierarchy, markup);
            var newHourlyData = new BillingHourlyData
            {
                UsageSourceString = usageSource,
                UsageEventId = record.EventId,
                AggregatedUnits = hourlyResourceValue,
                Units = valueToUse,
                Cost = cost,
                StartTime = startHour,
                EndTime = endHour,
                MeteredResourceName = resourceName,
                ProviderName = record.ProviderName,
                ResourceId = record.ResourceId,
                ServiceType = record.ServiceType,
                SubscriptionId = registeredSubscriptionId,
                Properties = collectedProperties,
                MeteredResourcePricingDataId = pricing.Id,
                Count = 1,
                IsReadyForProcessing = true,
                PricingProfileHierarchy = pricingHierarchy,
                MarkupPercent = markup
            };
            return newHourlyData;
        }
    }
}
