/*
 * Flat usage record whose members are all scalars; it matches SimulationUsageRecord except that
 * Properties and Resources are single strings and it has no time offset fields.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using System;

    public class UsageRecordCsv
    {

        public long RecordId { get; set; }

        public string ExternalRecordId { get; set; }

        public string SubscriptionId { get; set; }

        public string ProviderName { get; set; }

        public string ResourceId { get; set; }

        public string ServiceType { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string Properties { get; set; }

        public string Resources { get; set; }

    }
}
