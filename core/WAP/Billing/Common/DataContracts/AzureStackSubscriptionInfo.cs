/*
 * Plain record of one Azure Stack subscription's identity, owner, tenant, offer and state, all
 * held as strings with no checks or conversion.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class AzureStackSubscriptionInfo
    {
        public string id { get; set; }

        public string subscriptionId { get; set; }

        public string delegatedProviderSubscriptionId { get; set; }

        public string displayName { get; set; }

        public string owner { get; set; }

        public string tenantId { get; set; }

        public string routingResourceManagerType { get; set; }

        public string offerId { get; set; }

        public string state { get; set; }
    }
}
