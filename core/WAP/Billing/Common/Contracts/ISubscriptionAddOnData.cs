/*
 * Links an add-on instance to a subscription and admin, with its monthly fee, acquisition,
 * creation and deletion times, and a deleted flag.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface ISubscriptionAddOnData
    {
        Int64 Id { get; set; }

        String SubscriptionId { get; set; }

        System.String AddOnId { get; set; }

        System.String AddOnInstanceId { get; set; }

        Boolean IsDeleted { get; set; }

        System.String AddOnName { get; set; }

        System.String AdminId { get; set; }

        System.Decimal MonthlyAddOnFee { get; set; }

        DateTime? AcquisitionTime { get; set; }

        DateTime DeletedTime { get; set; }

        DateTime CreatedTime { get; set; }

        /// <summary>
        /// Get-only, unlike SubscriptionId, so only the id can be assigned through this interface.
        /// </summary>
        ISubscriptionData Subscription { get; }
    }
}
