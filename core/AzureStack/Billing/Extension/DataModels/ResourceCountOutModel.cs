/*
 * Portal-registered subclass of the ResourceCountOut contract with no added members; the second
 * constructor fills it from an existing contract through DataMapper.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{

    [TypeMetadataModel(typeof(ResourceCountOutModel),
    "BillingExtension.DataModels")]
    public sealed class ResourceCountOutModel : ResourceCountOut
    {
        public ResourceCountOutModel() { }
        public ResourceCountOutModel(ResourceCountOut input)
        {
            DataMapper.Map(input, this);
        }
    }
}
