/*
 * Portal type-metadata model that carries one activation key string between the portal and the
 * server.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(ActivationTextModel),
    "BillingExtension.DataModels")]
    public sealed class ActivationTextModel
    {
        public string ActivationKey { get; set; }
    }
}
