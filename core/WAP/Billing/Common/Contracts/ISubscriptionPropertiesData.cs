/*
 * Stores one Key and Value string pair for a subscription, with the time it was last updated.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface ISubscriptionPropertiesData
    {
        Int32 Id { get; set; }

        System.String SubscriptionId { get; set; }

        System.String Key { get; set; }

        System.String Value { get; set; }

        DateTime LastUpdatedTime { get; set; }
    }
}
