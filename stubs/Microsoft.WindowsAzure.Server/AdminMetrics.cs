// Stand-in for the Windows Azure Pack admin API metric contracts (Microsoft.WindowsAzure.Server.AdminManagement), as plain data classes.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.WindowsAzure.Server.AdminManagement
{
    [DataContract]
    public class MetricValue
    {
        [DataMember] public DateTime TimeCreated { get; set; }
        [DataMember] public double Total { get; set; }
        [DataMember] public double Minimum { get; set; }
        [DataMember] public double Maximum { get; set; }
        [DataMember] public long Count { get; set; }
    }

    [DataContract]
    public class ResourceMetricSet
    {
        public ResourceMetricSet() { Values = new List<MetricValue>(); }
        [DataMember] public string Name { get; set; }
        [DataMember] public string PrimaryAggregationType { get; set; }
        [DataMember] public string Unit { get; set; }
        [DataMember] public TimeSpan TimeGrain { get; set; }
        [DataMember] public DateTime StartTime { get; set; }
        [DataMember] public DateTime EndTime { get; set; }
        [DataMember] public List<MetricValue> Values { get; set; }
    }

    [CollectionDataContract]
    public class ResourceMetricSets : List<ResourceMetricSet> { }
}
