/*
 * Builds two chart-ready metric sets for one subscription and metered resource from the daily
 * aggregate records: one with daily unit totals and one with those totals spread over 24 hours.
 * The time window ends at the request's EndTime, or at now in UTC, and starts at the request's
 * StartTime, or one hour before the end. The end is then capped at the last time the
 * BillingDbContext's "BillingDailyAggregator" state says it processed. No records are read at all
 * unless that state exists with a time later than the SQL Server minimum date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    internal class ResourceUsageMetricsCalculator
    {
        public static List<ResourceMetricResponse> GetResourceUsageMetrics(string subscriptionId, MeteredResourceMetricRequest input, BillingDbContext db)
        {
            // Times are converted to UTC so they compare consistently with the stored record
            // times.
            var endTime = input.EndTime.HasValue ? input.EndTime.Value.ToUniversalTime() : DateTime.UtcNow;
            DateTime startTime;

            // An end at or below MinValue plus one hour is rejected, since the default start of
            // end minus one hour could not be represented.
            if (endTime <= DateTime.MinValue.Add(TimeSpan.FromHours(1)))
                throw new ArgumentException("Invalid endTime specified: " + input.EndTime);

            var validEndTime = endTime;
            // The start is derived from the uncapped end; for example, with end 10:00 and no
            // StartTime given, the start is 09:00 UTC.
            startTime = input.StartTime.HasValue ? input.StartTime.Value.ToUniversalTime() : validEndTime.Subtract(TimeSpan.FromHours(1));

            var mrpId = input.MeteredResourcePricingId;
            var mrp = db.GetMeteredPricingData(mrpId);

            // An unknown pricing id fails with ArgumentException rather than returning empty sets.
            if (mrp == null)
                throw new ArgumentException("No such Metered Resource found with id: " + input.MeteredResourcePricingId);

            var dailyAggregateData = new List<BillingDailyData>();

            // find daily aggregate record of usage done so far
            var state = db.GetFirstOrDefaultState("BillingDailyAggregator");
            if (state != null && state.LastProcessedTime > System.Data.SqlTypes.SqlDateTime.MinValue.Value)
            {
                // Example: the request ends at 12:00 and the aggregator last processed 06:00, so
                // only records starting before 06:00 are read, and both sets report 06:00 as their
                // EndTime.
                validEndTime = GetMin(endTime, state.LastProcessedTime);
                dailyAggregateData = db.BillingDailyRecords
                    .Where(d => d.SubscriptionId == subscriptionId
                                && d.MeteredResourcePricingDataId == mrpId
                                && d.StartTime >= startTime
                                && d.StartTime < validEndTime)
                    .Take(1000).ToList();
            }

            // Example: a day with Units 48 gives Total 48 and the annotation "Avg: 2 Per Hour".
            var payloads = dailyAggregateData.Select(dr => new ResourceMetricSample()
            {
                Count = dr.Count,
                Maximum = 0,
                Minimum = 0,
                TimeCreated = dr.EndTime,
                Total = dr.Units,
                Annotation = "Avg: " + dr.Units / 24 + " Per Hour"
            }).ToList();

            // The same records again, with Total set to the daily units divided by 24, giving a
            // per-hour average series.
            var payloads2 = dailyAggregateData.Select(dr => new ResourceMetricSample()
            {
                Count = dr.Count,
                Maximum = 0,
                Minimum = 0,
                TimeCreated = dr.EndTime,
                Total = dr.Units / 24,
                Annotation = "Average"
            }).ToList();

            // A one-day grain matches the daily granularity of the aggregate records.
            var timeGrain = TimeSpan.FromDays(1);
            var metricRes1 = new ResourceMetricSet()
            {
                Name = mrp.MeteredResourceDisplayName,
                DisplayName = mrp.MeteredResourceDisplayName,
                StartTime = startTime,
                EndTime = validEndTime,
                TimeGrain = timeGrain,
                TimeGrainAsString = timeGrain.ToString(),
                PrimaryAggregationType = "Total",
                Payload = payloads,
                Unit = mrp.UnitDisplayName,
                IsAlertable = false
            };

            var metricRes2 = new ResourceMetricSet()
            {
                Name = mrp.MeteredResourceDisplayName + " per hour",
                DisplayName = mrp.MeteredResourceDisplayName + " per hour",
                StartTime = startTime,
                EndTime = validEndTime,
                TimeGrain = timeGrain,
                TimeGrainAsString = timeGrain.ToString(),
                PrimaryAggregationType = "Total",
                Payload = payloads2,
                Unit = mrp.UnitDisplayName + " per hour",
                IsAlertable = false
            };

            // Both responses carry the same fixed Code and Message; only Data differs.
            var resourceMetricResponse1 = new ResourceMetricResponse() { Code = "X0001", Message = "Message", Data = metricRes1 };
            var resourceMetricResponse2 = new ResourceMetricResponse() { Code = "X0001", Message = "Message", Data = metricRes2 };
            return new List<ResourceMetricResponse>() { resourceMetricResponse1, resourceMetricResponse2 };
        }

        /// <summary>
        /// On equal times date1 is returned; either choice gives the same value.
        /// </summary>
        private static DateTime GetMin(DateTime date1, DateTime date2)
        {
            return date1 <= date2 ? date1 : date2;
        }
    }
}
