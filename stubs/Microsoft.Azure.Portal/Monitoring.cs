// Stand-in for the Windows Azure Pack portal SDK's monitoring chart data (Microsoft.Azure.Portal.Monitoring.Data):
// metric sets with their gaps filled at the time grain, and the chart view model of one set.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;

namespace Microsoft.Azure.Portal.Monitoring.Data
{
    public enum ChartGapFillingBehavior { FillWithNone, FillWithOriginAndTerminalValues }

    /// <summary>One metric's samples over a time window.</summary>
    public class MetricSet
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Unit { get; set; }
        public string PrimaryAggregationType { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan TimeGrain { get; set; }
        public List<ResourceMetricSample> Samples { get; set; }
    }

    public static class MetricPayloadHelper
    {
        /// <summary>
        /// One metric set per resource set, with its samples plus an empty sample (no count) at every time-grain
        /// slot from startTime to endTime that holds none, in time order.
        /// </summary>
        public static List<MetricSet> FillGaps(IEnumerable<ResourceMetricSet> sets, DateTime startTime, DateTime endTime)
        {
            var result = new List<MetricSet>();
            foreach (var set in sets)
            {
                var samples = new List<ResourceMetricSample>(set.Payload ?? new List<ResourceMetricSample>());
                for (var slot = startTime; set.TimeGrain > TimeSpan.Zero && slot <= endTime; slot += set.TimeGrain)
                {
                    var next = slot + set.TimeGrain;
                    if (!samples.Any(s => s.TimeCreated >= slot && s.TimeCreated < next))
                        samples.Add(new ResourceMetricSample { TimeCreated = slot });
                }
                result.Add(new MetricSet
                {
                    Name = set.Name, DisplayName = set.DisplayName ?? set.Name, Unit = set.Unit, PrimaryAggregationType = set.PrimaryAggregationType,
                    StartTime = startTime < set.StartTime ? startTime : set.StartTime, EndTime = endTime > set.EndTime ? endTime : set.EndTime,
                    TimeGrain = set.TimeGrain, Samples = samples.OrderBy(s => s.TimeCreated).ToList()
                });
            }
            return result;
        }
    }

    /// <summary>A metric set as a portal chart shows it.</summary>
    public class MetricSetViewModel
    {
        public MetricSetViewModel(MetricSet set)
        {
            Name = set.Name;
            DisplayName = set.DisplayName;
            Unit = set.Unit;
            StartTime = set.StartTime;
            EndTime = set.EndTime;
            TimeGrain = set.TimeGrain;
            TimeRange = set.EndTime - set.StartTime;
            Samples = set.Samples;
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Unit { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public TimeSpan TimeGrain { get; set; }
        public TimeSpan TimeRange { get; set; }
        public bool IsSelected { get; set; }
        /// <summary>A ChartGapFillingBehavior name.</summary>
        public string ChartGapFillingBehavior { get; set; }
        public List<ResourceMetricSample> Samples { get; set; }
    }
}
