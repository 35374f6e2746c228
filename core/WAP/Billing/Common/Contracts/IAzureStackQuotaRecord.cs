/*
 * Describes a quota record for one subscription, user and service resource over a StartTime to
 * EndTime window. It gives the maximum and consumed quota as decimals with a unit name, and an
 * IsProcessed flag.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IAzureStackQuotaRecord
    {
        long Id { get; set; }

        string SubscriptionId { get; set; }

        string UserId { get; set; }

        string ServiceProvider { get; set; }

        string ResourceName { get; set; }

        string ResourceDisplayName { get; set; }

        decimal MaxQuota { get; set; }

        decimal ConsumedQuota { get; set; }

        string UnitDisplayName { get; set; }

        bool IsProcessed { get; set; }

        DateTime StartTime { get; set; }

        DateTime EndTime { get; set; }

        DateTime CreatedTime { get; set; }

    }
}
