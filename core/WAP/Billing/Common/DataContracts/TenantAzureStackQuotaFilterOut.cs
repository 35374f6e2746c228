/*
 * Filter options offered to a tenant for Azure Stack quota views: subscriptions, billing periods
 * and quota names per provider, with each collection starting empty rather than null.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class TenantAzureStackQuotaFilterOut
    {
        public TenantAzureStackQuotaFilterOut()
        {
            this.SubscriptionIds = new List<string>();
            this.BillingCyclePeriods = new List<BillingCyclePeriod>();
            this.Resources = new Dictionary<string, List<string>>();
        }

        public List<string> SubscriptionIds { get; set; }
        public List<BillingCyclePeriod> BillingCyclePeriods { get; set; }

        // KEY -> QUOTA PROVIDER, VALUE -> QUOTA LIST
        public Dictionary<string,List<string>> Resources { get; set; }
    }
}
