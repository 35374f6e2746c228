/*
 * Input criteria for an Azure Stack quota overview: the subscriptions, quota providers and
 * resource names to match, plus a billing period. The three lists start empty, but QuotaPeriod
 * starts null.
 */
using System.Collections.Generic;


namespace SelbeLix.WAP.Billing.Common.DataContracts.AzureStack
{
    public class AzureStackQuotaOverviewIn
    {
        public List<string> SubscriptionIds { get; set; }
        public List<string> QuotaProviderList { get; set; }
        public List<string> QuotaResourceNames { get; set; }
        public BillingCyclePeriod QuotaPeriod { get; set; }

        public AzureStackQuotaOverviewIn()
        {
            SubscriptionIds = new List<string>();
            QuotaResourceNames = new List<string>();
            QuotaProviderList = new List<string>();
        }
    }
}
