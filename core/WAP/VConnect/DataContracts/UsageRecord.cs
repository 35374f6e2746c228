using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// A usage record as the usage API hands it to the billing side, in the Windows Azure usage
    /// contract namespace.
    /// </summary>
    [DataContract(Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class UsageRecord
    {
        [DataMember]
        public long EventId { get; set; }

        [DataMember]
        public string ExternalRecordId { get; set; }

        [DataMember]
        public string ResourceId { get; set; }

        [DataMember]
        public DateTime StartTime { get; set; }

        [DataMember]
        public DateTime EndTime { get; set; }

        [DataMember]
        public string ProviderName { get; set; }

        [DataMember]
        public string ServiceType { get; set; }

        [DataMember]
        public string SubscriptionId { get; set; }

        [DataMember]
        public IDictionary<string, string> Properties { get; set; }

        [DataMember]
        public IDictionary<string, string> Resources { get; set; }
    }
}
