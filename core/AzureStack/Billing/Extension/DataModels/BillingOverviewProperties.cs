/*
 * Carries the name and text status that a billing overview nests under its Properties.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(BillingOverviewProperties), "BillingExtension.DataModels")]
    public sealed class BillingOverviewProperties
    {
        public string Name { get; set; }
        public string Status { get; set; }
    }
}
