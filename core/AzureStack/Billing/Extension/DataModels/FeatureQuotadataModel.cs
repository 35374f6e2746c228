/*
 * Names a feature quota with a fractional Value and an integer Consumed count; nothing here
 * relates the two.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(FeatureQuotadataModel), "BillingExtension.DataModels")]
    public sealed class FeatureQuotadataModel
    {
        public string Name { get; set; }

        public double Value { get; set; }
        public int Consumed { get; set; }
    }
}
