/*
 * Card details and metadata for a Stripe payment, plus the user, invoice and token ids.
 * Newtonsoft's JsonProperty names put the card fields out under bracketed keys such as
 * card[number] and card[cvc]. LoggedInUserId, InvoiceId and TokenId carry no attribute, so they
 * are written under their own names.
 */
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class StripeCardOptionsIn
    {
        public string LoggedInUserId { get; set; }
        public long InvoiceId { get; set; }
        public string TokenId { get; set; }

        /// <summary>
        /// The month and year are nullable, so an absent value stays null instead of becoming 0.
        /// </summary>
        [JsonProperty("card[exp_month]")]
        public int? ExpirationMonth { get; set; }
        [JsonProperty("card[exp_year]")]
        public int? ExpirationYear { get; set; }
        [JsonProperty("card[number]")]
        public string Number { get; set; }
        [JsonProperty("card[address_city]")]
        public string AddressCity { get; set; }
        [JsonProperty("card[address_country]")]
        public string AddressCountry { get; set; }
        [JsonProperty("card[address_line1]")]
        public string AddressLine1 { get; set; }
        [JsonProperty("card[address_line2]")]
        public string AddressLine2 { get; set; }

        [JsonProperty("card[address_state]")]
        public string AddressState { get; set; }
        [JsonProperty("card[address_zip]")]
        public string AddressZip { get; set; }
        [JsonProperty("card[currency]")]
        public string Currency { get; set; }
        [JsonProperty("card[cvc]")]
        public string Cvc { get; set; }
        [JsonProperty("card[name]")]
        public string Name { get; set; }
        /// <summary>
        /// Typed as object, so any value is serialized as it stands under the metadata key.
        /// </summary>
        [JsonProperty("metadata")]
        public object MetaData { get; set; }
    }
}
