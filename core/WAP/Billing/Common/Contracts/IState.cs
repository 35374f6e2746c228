/*
 * One named progress record: the last usage id, as an Int64 or as string data, the last processed
 * time, and an optional last seen time.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IState
    {
        String StateName { get; set; }

        Int64 LastUsageId { get; set; }

        DateTime LastProcessedTime { get; set; }

        DateTime? LastSeenTime { get; set; }

        String LastUsageIdData { get; set; }
    }
}
