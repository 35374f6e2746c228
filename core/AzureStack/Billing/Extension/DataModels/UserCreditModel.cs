/*
 * Presents user credits as a subtype of UserCreditsInfo; it can be built empty or from an existing
 * credits info, which DataMapper maps onto the new instance.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(UserCreditModel), "BillingExtension.DataModels")]
    public sealed class UserCreditModel : UserCreditsInfo
    {
        public UserCreditModel() : base()
        {
        }
        public UserCreditModel(UserCreditsInfo userCreditsInfo)
        {
            DataMapper.Map<UserCreditsInfo, UserCreditModel>(userCreditsInfo, this); 
        }
    }
}
