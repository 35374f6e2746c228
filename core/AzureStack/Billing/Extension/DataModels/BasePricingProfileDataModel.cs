/*
 * Holds a base pricing profile's id and name and joins them for display: id 7 with name "Gold"
 * gives "7 - Gold", and a null name gives "7 - ".
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(BasePricingProfileDataModel), "BillingExtension.DataModels")]
    public sealed class BasePricingProfileDataModel
    {
        
        public int BaseProfileId { get; set; }

        public string BaseProfileName { get; set; }

        public string BaseProfileString
        {
            get
            {
                return $"{BaseProfileId} - {BaseProfileName}";
            }
        }
    }
}
