/*
 * Data contract for a base pricing profile: an ID and a name, plus a combined "ID - name" label
 * that is computed but kept out of JSON.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BasePricingProfileDataOut
    {
        public int BaseProfileId { get; set; }

        public string BaseProfileName { get; set; }

        /// <summary>
        /// JsonIgnore keeps this derived label out of Newtonsoft output. Id 7 with name "Gold"
        /// gives "7 - Gold".
        /// </summary>
        [JsonIgnore]
        public string BaseProfileString
        {
            get
            {
                return string.Format("{0} - {1}", BaseProfileId, BaseProfileName);
            }
        }
    }
}
