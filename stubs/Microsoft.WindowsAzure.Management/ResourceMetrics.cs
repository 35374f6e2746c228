// Stand-in for the Windows Azure Pack resource-provider monitoring contracts
// (Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts), as plain data classes.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts
{
    [DataContract]
    public class ResourceMetricSample
    {
        [DataMember] public DateTime TimeCreated { get; set; }
        [DataMember] public double Total { get; set; }
        [DataMember] public double Minimum { get; set; }
        [DataMember] public double Maximum { get; set; }
        [DataMember] public long Count { get; set; }
        [DataMember] public string Annotation { get; set; }
    }

    [DataContract]
    public class ResourceMetricSet
    {
        [DataMember] public string Name { get; set; }
        [DataMember] public string DisplayName { get; set; }
        [DataMember] public DateTime StartTime { get; set; }
        [DataMember] public DateTime EndTime { get; set; }
        [DataMember] public TimeSpan TimeGrain { get; set; }
        [DataMember] public string TimeGrainAsString { get; set; }
        [DataMember] public string PrimaryAggregationType { get; set; }
        [DataMember] public string Unit { get; set; }
        [DataMember] public bool IsAlertable { get; set; }
        [DataMember] public List<ResourceMetricSample> Payload { get; set; }
    }

    [DataContract]
    public class ResourceMetricResponse
    {
        [DataMember] public string Code { get; set; }
        [DataMember] public string Message { get; set; }
        [DataMember] public ResourceMetricSet Data { get; set; }
    }
}
