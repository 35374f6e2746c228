/*
 * Portal-registered subclass of the StripeCardOptionsIn contract that adds nothing and exposes its
 * members unchanged.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(StripeCardOptionsInModel),
    "BillingExtension.DataModels")]
    public sealed class StripeCardOptionsInModel : StripeCardOptionsIn
    {
    }

}
