/*
 * Describes a pricing profile, its markup and the base profiles linked to it, built empty, from a
 * BasePricingProfileMappingDataOut or from explicit values; every constructor starts BaseProfiles
 * as a new list.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Microsoft.Portal.TypeMetadata;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(BasePricingProfileMappingDataModel), "BillingExtension.DataModels")]
    public sealed class BasePricingProfileMappingDataModel
    {
        public int MaxBaseProfileLinkCount { get; set; }
        public int ProfileId { get; set; }
        public string ProfileName { get; set; }
        public decimal MarkupPercent { get; set; }
        public List<BasePricingProfileDataModel> BaseProfiles { get; set; }

        /// <summary>
        /// Joins each base profile's display string with commas and no spaces: profiles (3, "Gold")
        /// and (5, "Silver") give "3 - Gold,5 - Silver", and an empty list gives an empty string.
        /// </summary>
        public string LinkedProfiles
        {
            get
            {
                return string.Join(",",
                    BaseProfiles.Select(x => x.BaseProfileString));
            }
        }
        public BasePricingProfileMappingDataModel()
        {
            this.BaseProfiles = new List<BasePricingProfileDataModel>();
        }

        public BasePricingProfileMappingDataModel(BasePricingProfileMappingDataOut data)
        {
            this.BaseProfiles = new List<BasePricingProfileDataModel>();

            DataMapper.Map<BasePricingProfileMappingDataOut, BasePricingProfileMappingDataModel>(data, this);

            // After DataMapper.Map, this loop adds one new object per source base profile, copying
            // only id and name; a null data or data.BaseProfiles throws.
            foreach(var item in data.BaseProfiles)
            {
                this.BaseProfiles.Add(new BasePricingProfileDataModel()
                {
                    BaseProfileId = item.BaseProfileId,
                    BaseProfileName = item.BaseProfileName
                });
            }
            
        }
        public BasePricingProfileMappingDataModel(int profileId, string profileName,
                          decimal markupPercent, List<BasePricingProfileDataModel> baseProfiles)
        {
            this.BaseProfiles = new List<BasePricingProfileDataModel>();

            this.ProfileId = profileId;
            this.ProfileName = profileName;
            this.MarkupPercent = markupPercent;

            // Copies the caller's items into the new list, so later changes to the passed list
            // don't reach this one; a null list throws ArgumentNullException.
            this.BaseProfiles.AddRange(baseProfiles);
        }

    }
}
