/*
 * One tier: where it starts and its discount percent, with no range checks.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(TierDiscountRateModel), "BillingExtension.DataModels")]
    public sealed class TierDiscountRateModel
    {
        public decimal Start { get; set; }

        public decimal DiscountPercent { get; set; }
    }
}
