/*
 * Records a minimum monthly fee for one subscription, admin and pricing profile over a start to
 * end time. It also carries a processed flag and the subscription's deletion state.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface ISubscriptionMinimumMonthlyFeeData
    {
        Int32 Id { get; set; }

        System.String AdminId { get; set; }

        Int32 PricingProfileId { get; set; }

        System.String SubscriptionId { get; set; }

        DateTime SubscriptionUpdatedTime { get; set; }

        DateTime CreatedTime { get; set; }

        DateTime UpdatedTime { get; set; }

        Decimal MinimumMonthlyFee { get; set; }

        Boolean IsProcessed { get; set; }

        Boolean IsSubscriptionDeleted { get; set; }

        DateTime SubscriptionDeletedTime { get; set; }

        DateTime StartTime { get; set; }

        DateTime EndTime { get; set; }

        /// <summary>
        /// Kept apart from MinimumMonthlyFee, so the configured fee and the billable amount are
        /// both stored.
        /// </summary>
        Decimal BillableMinimumMonthlyFee { get; set; }
    }
}
