/*
 * Holds a resource utilization reading for a subscription, admin and provider resource. It carries
 * current, maximum, minimum and limit values as Int64, a unit display name, a start time and an
 * update stamp.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IResourceUtilizationData
    {
        String SubscriptionId { get; set; }

        String AdminId { get; set; }

        String Provider { get; set; }

        String ResourceName { get; set; }

        String ResourceUnitDisplayName { get; set; }

        Int64 CurrentValue { get; set; }

        Int64 MaxValue { get; set; }

        Int64 MinValue { get; set; }

        Int64 Limit { get; set; }
        
        DateTime StartTime { get; set; }

        DateTime UpdatedTime { get; set; }

        String UpdatedBy { get; set; }
    }
}
