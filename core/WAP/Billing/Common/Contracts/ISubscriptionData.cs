/*
 * Describes a subscription: its identity, plan, owner and co-admins, state codes, deletion and
 * suspension, quota and pricing profile links, commitment and one-time fee settings, and
 * processing timestamps.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface ISubscriptionData
    {
        String SubscriptionId { get; set; }

        System.String PlanName { get; set; }

        System.String SubscriptionName { get; set; }

        /// <summary>
        /// State and LifeCycleState are raw Int32 codes, not enums, so the type enforces no set of
        /// values.
        /// </summary>
        Int32 State { get; set; }

        Int32 LifeCycleState { get; set; }

        System.String LastErrorMessage { get; set; }

        System.String AdminId { get; set; }

        System.String CoAdminIds { get; set; }
        
        Boolean IsDeleted { get; set; }

        /// <summary>
        /// QuotaId and PricingProfileId are nullable, so a subscription can have neither.
        /// GetPricingProfile is a method and not part of the settable data.
        /// </summary>
        Nullable<Int32> QuotaId { get; set; }
        
        DateTime CreatedTime { get; set; }

        DateTime UpdatedTime { get; set; }

        DateTime QuotaUpdatedTime { get; set; }

        /// <summary>
        /// DeletedTime is non-nullable, so IsDeleted, not this value, tells whether the
        /// subscription is deleted.
        /// </summary>
        DateTime DeletedTime { get; set; }

        DateTime? LastProcessedCspLicenseTime { get; set; }

        DateTime? LastProcessedResourceUtilizationTime { get; set; }

        Boolean IsCleanupCompletedAfterDelete { get; set; }

        int? PricingProfileId { get; set; }

        DateTime? CommitmentExpiryDate { get; set; }

        string SuspendedBy { get; set; }

        DateTime? SuspendedTime { get; set; }

        bool ShouldApplyOneTimeFee { get; set; }

        DateTime OneTimeFeeExpiryDate { get; set; }

        Byte[] RowVersion { get; set; }

        IPricingProfileData GetPricingProfile();
    }
}
