using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// Asks for the credit left on one subscription's credit definition of a metered resource.
    /// </summary>
    public class RemainingResourceCreditIn
    {
        public string SubscriptionId { get; set; }
        public ResourceCreditType CreditType { get; set; }
        public string MeteredResourcePricingName { get; set; }
        public System.Collections.Generic.IDictionary<string, string> FilterProperties { get; set; }
    }
}
