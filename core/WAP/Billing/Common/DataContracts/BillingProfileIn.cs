/*
 * Billing profile input that meets IBillingProfile by handing back OwnerProfile itself, so
 * GetBillingProfile returns null until OwnerProfile is set.
 */
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingProfileIn : IBillingProfile
    {
        public string SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }

        public long BillingProfileId { get; set; }

        public ITenantBasicProfile OwnerProfile { get; set; }

        public ITenantBasicProfile GetBillingProfile()
        {
            return OwnerProfile;
        }
    }
}
