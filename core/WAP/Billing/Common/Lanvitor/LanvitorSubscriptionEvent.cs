/*
 * Carries one subscription's event data: its identity, owning org and offer, status and type as
 * raw strings, trial end, admin flag, audit timestamps, creator, and quota settings kept as JSON
 * text.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class LanvitorSubscriptionEvent
    {
        public Guid Id { get; set; }
        public string SubscriptionName { get; set; }
        public Guid OrgId { get; set; }
        public Guid OfferId { get; set; }
        public string StatusString { get; set; }
        public string SubscriptionTypeString { get; set; }
        public DateTime? TrialEndDate { get; set; }
        public bool IsAdminSubscription { get; set; }

        public DateTime? Created { get; set; }
        public DateTime? Updated { get; set; }
        public string CreatedByUserId { get; set; }
        public string ServiceQuotaSettingsJson { get; set; }
    }
}
