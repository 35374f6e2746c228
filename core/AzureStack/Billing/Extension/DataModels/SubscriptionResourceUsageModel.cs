/*
 * Holds one metered resource's usage and cost for a subscription: consumed units, included unit
 * credits and cost; no value is computed or checked here.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(SubscriptionResourceUsageModel), "BillingExtension.DataModels")]
    public class SubscriptionResourceUsageModel
    {
        public string SubscriptionId { get; set; }
        public int MeteredResourceId { get; set; }
        public string MeteredResourceName { get; set; }
        public decimal ConsumedUnits { get; set; }
        public string Units { get; set; }
        public decimal IncludedUnitCredits { get; set; }
        public decimal Cost { get; set; }
        public string Currency { get; set; }
    }
}
