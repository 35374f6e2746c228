/*
 * Exposes StateOut under this namespace's type metadata without adding any members.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(StateOutModel), "BillingExtension.DataModels")]
    public sealed class StateOutModel : StateOut
    { }
}
