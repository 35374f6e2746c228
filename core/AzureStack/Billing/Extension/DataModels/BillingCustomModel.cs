/*
 * Portal model registered under a separate CustomDataModel namespace, holding one string property.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(BillingCustomModel),
    "BillingExtension.CustomDataModel")]
    public sealed class BillingCustomModel
    {
        public string TestProperty { get; set; }
    }

}
