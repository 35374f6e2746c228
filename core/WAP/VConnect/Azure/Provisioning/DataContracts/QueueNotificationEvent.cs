/*
 * Holds subscription event data as settable properties with no logic or validation, so any
 * property may be left at its default.
 */
using System;

namespace SelbeLix.WAP.VConnect.Azure.Provisioning.DataContracts
{
    public class QueueNotificationEvent
    {
        public Guid Id { get; set; }

        public string SubscriptionName { get; set; }

        public Guid OrgId { get; set; }

        public Guid OfferId { get; set; }

        public string StatusString { get; set; }

        public string SubscriptionTypeString { get; set; }

        /// <summary>
        /// Nullable, so a missing date stays null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? TrialEndDate { get; set; }

        public bool IsAdminSubscription { get; set; }

        public DateTime? Created { get; set; }

        public DateTime? Updated { get; set; }

        public string CreatedByUserId { get; set; }

        /// <summary>
        /// Kept as raw JSON text; this class never parses it.
        /// </summary>
        public string ServiceQuotaSettingsJson { get; set; }
    }
}
