/*
 * Portal-registered subclass of the ResourceCostOut contract with no added members; the second
 * constructor fills it from an existing contract through DataMapper.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(ResourceCostOutModel),
    "BillingExtension.DataModels")]
    public sealed class ResourceCostOutModel : ResourceCostOut
    {
        public ResourceCostOutModel() { }
        public ResourceCostOutModel(ResourceCostOut input)
        {
            DataMapper.Map(input, this);
        }
    }
}
