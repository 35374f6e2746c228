/*
 * Plain data holder pairing an MRPId and provider name with an optional last-seen time.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using System;

    public class MRPUsageStatus
    {
        public long MRPId { get; set; }
        public string ProviderName { get; set; }
        public DateTime? LastSeenTime { get; set; }
    }
}
