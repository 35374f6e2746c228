/*
 * One row counting the resources of a metered resource type within a subscription.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ResourceCountOut
    {
        public string AdminId { get; set; }
        public string SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }
        public string ProviderName { get; set; }
        public string ServiceType { get; set; }
        public string MeteredResourceName { get; set; }
        public string MeteredResourceDisplayName { get; set; }
        public long MeteredResourceId { get; set; }
        public int ResourceCount { get; set; }
    }
}
