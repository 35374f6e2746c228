/*
 * Usage record exchanged through DataContract serialization. The source, event, resource, window,
 * provider, service, subscription and both dictionaries are data members. The Id, timestamps,
 * processed flag, JSON strings and row version are excluded from serialization. Json.NET builds
 * instances through the constructor that takes two dictionaries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelbeLix.Billing.Contracts
{
    [DataContract(Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class UsageRecord : IUsageRecord
    {
        [DataMember]
        public string UsageSourceString { get; set; }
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

        /// <summary>
        /// These members are skipped by DataContract serialization. This class never fills
        /// PropertiesJson or ResourcesJson from the dictionaries, so whoever saves the record must
        /// keep them in step.
        /// </summary>
        [IgnoreDataMember]
        public long Id { get; set; }
        [IgnoreDataMember]
        public DateTime CreatedTime { get; set; }
        [IgnoreDataMember]
        public DateTime ProcessedTime { get; set; }
        [IgnoreDataMember]
        public bool IsProcessed { get; set; }
        [IgnoreDataMember]
        public string PropertiesJson { get; set; }
        [IgnoreDataMember]
        public string ResourcesJson { get; set; }
        [IgnoreDataMember]
        public byte[] RowVersion { get; set; }



        public UsageRecord()
        {
        }

        /// <summary>
        /// Json.NET passes the deserialized dictionaries here, or null for one that is absent from
        /// the JSON. Both are stored by reference as given.
        /// </summary>
        [JsonConstructor]
        public UsageRecord(Dictionary<string, string> properties, Dictionary<string, string> resources)
        {
            this.Properties = properties;
            this.Resources = resources;
        }

    }
}
