/*
 * Extends PricingProfile with portal-side fields: a lowercase id string from the inherited Id,
 * flags for the base-profile selector and for updating existing subscriptions, and a list of
 * eligible base profiles.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(PricingProfileModel), "BillingExtension.DataModels")]
    public sealed class PricingProfileModel: PricingProfile
    {
        [IgnoreAttribute()]
        public string id {
            get
            {
                return this.Id.ToString();
            }
        }


        public bool IsDisableBaseProfileSelectOption { get; set; }
        public bool UpdateExistingSubscriptions { get; set; }

        public List<BasePricingProfileDataModel> EligibleBasePricingProfiles { get; set; }

        /// <summary>
        /// Both lists start empty, including the inherited BasePricingProfileIds.
        /// </summary>
        public PricingProfileModel()
        {
            EligibleBasePricingProfiles = new List<BasePricingProfileDataModel>();
            BasePricingProfileIds = new List<int>();
        }
    }
}
