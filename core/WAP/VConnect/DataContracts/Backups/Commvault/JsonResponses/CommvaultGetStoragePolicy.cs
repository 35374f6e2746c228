/*
 * Json.NET shapes for a Commvault storage policy list, where each Policy gives a policy name and a
 * numeric id.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses
{
    public class CommvaultGetStoragePolicy
    {
        /// <summary>
        /// Policies stays null when the reply omits the array.
        /// </summary>
        [JsonProperty("policies")]
        public List<Policy> Policies { get; set; }
    }

    public class Policy
    {
        [JsonProperty("storagePolicyName")]
        public string StoragePolicyName { get; set; }

        [JsonProperty("storagePolicyId")]
        public int StoragePolicyId { get; set; }
    }
}
