/*
 * Shape of a Stripe token for Newtonsoft.Json. Each property maps to a lowercase snake_case key.
 * The nested bank account and card objects are created in the constructor.
 */
using Newtonsoft.Json;
using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class StripeTokenIn 
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("object")]
        public string Object { get; set; }

        [JsonProperty("bank_account")]
        public StripeBankAccountIn StripeBankAccount { get; set; }

        [JsonProperty("card")]
        public StripeCardIn StripeCard { get; set; }

        [JsonProperty("client_ip")]
        public string ClientIp { get; set; }

        /// <summary>
        /// Nullable, so a missing created value stays null.
        /// </summary>
        [JsonProperty("created")]
        public DateTime? Created { get; set; }

        [JsonProperty("livemode")]
        public bool LiveMode { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("used")]
        public bool? Used { get; set; }

        [JsonProperty("description")]
        [Obsolete("This property is not valid on tokens and will be removed in a later version.")]
        public string Description { get; set; }

        /// <summary>
        /// The nested objects start non-null, so readers can reach their members unless a caller or
        /// deserialized data later sets them to null.
        /// </summary>
        public StripeTokenIn()
        {
            StripeBankAccount = new StripeBankAccountIn();
            StripeCard = new StripeCardIn();
        }

    }
}
