/*
 * Values for a subscription expiration e-mail. Most are copied from an ISubscriptionData when the
 * object is built.
 */
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class SubscriptionExpirationMailParams
    {
        public string AdminId { get; set; }

        public string PlanName { get; set; }

        public string SubscriptionId { get; set; }

        public string SubscriptionName { get; set; }

        public string State { get; set; }

        public string ExpiryOrDeletionDate { get; set; }

        public string CCMailIds { get; set; }

        /// <summary>
        /// There is no parameterless constructor, so a subscription is required, and a null one
        /// throws. ExpiryOrDeletionDate and CCMailIds are left null for the caller to set.
        /// </summary>
        public SubscriptionExpirationMailParams(ISubscriptionData subscription)
        {
            this.AdminId = subscription.AdminId;
            this.PlanName = subscription.PlanName;
            this.SubscriptionId = subscription.SubscriptionId;
            this.SubscriptionName = subscription.SubscriptionName;
            // The state enum is kept as its name text.
            this.State = subscription.State.ToString();
        }
    }
}
