/*
 * Maps one pricing profile, with its markup percent, to the base profiles linked to it.
 * LinkedProfiles joins those base profiles' labels into a single string. Both constructors start
 * BaseProfiles as an empty list, so reading it never meets null unless a caller replaces it.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BasePricingProfileMappingDataOut
    {
        public int MaxBaseProfileLinkCount { get; set; }

        public int ProfileId { get; set; }

        public string ProfileName { get; set; }

        public decimal MarkupPercent { get; set; }

        public List<BasePricingProfileDataOut> BaseProfiles { get; set; }

        /// <summary>
        /// Joins each base profile's "ID - name" label with a bare comma and no space, so (3,
        /// "Gold") and (5, "Std") give "3 - Gold,5 - Std". An empty list gives an empty string.
        /// </summary>
        public string LinkedProfiles
        {
            get
            {
                return string.Join(",", 
                    BaseProfiles.Select(x => x.BaseProfileString));
            }
        }

        public BasePricingProfileMappingDataOut()
        {
            this.BaseProfiles = new List<BasePricingProfileDataOut>();
        }

        /// <summary>
        /// The profiles are added to a new list, so later changes to the caller's list do not show
        /// here. A null baseProfiles makes AddRange throw. MaxBaseProfileLinkCount is not set here
        /// and stays zero.
        /// </summary>
        public BasePricingProfileMappingDataOut(int profileId, string profileName, decimal markupPercent, List<BasePricingProfileDataOut> baseProfiles)
        {
            this.BaseProfiles = new List<BasePricingProfileDataOut>();
            this.ProfileId = profileId;
            this.ProfileName = profileName;
            this.MarkupPercent = markupPercent;
            this.BaseProfiles.AddRange(baseProfiles);

        }
    }
}
