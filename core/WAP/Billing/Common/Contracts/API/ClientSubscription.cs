/*
 * Wraps a single subscription id as an API contract.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts.API
{
    public class ClientSubscription
    {
        public string SubscriptionId { get; set; }
    }
}
