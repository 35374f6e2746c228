/*
 * Holds one usage record for simulation, identified by record and external ids, subscription,
 * provider, resource and service type, with its time span.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using System;
    using System.Collections.Generic;

    public class SimulationUsageRecord
    {

        public long RecordId { get; set; }

        public string ExternalRecordId { get; set; }

        public string SubscriptionId { get; set; }

        public string ProviderName { get; set; }

        public string ResourceId { get; set; }

        public string ServiceType { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        /// <summary>
        /// Properties and Resources start null; callers must assign dictionaries before adding
        /// entries.
        /// </summary>
        public IDictionary<string, string> Properties { get; set; }

        public IDictionary<string, string> Resources { get; set; }

        public string StartTimeOffset { get; set; }
        public string EndTimeOffset { get; set; }

    }
}
