using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// The card object of a Stripe token posted by the payment page (only its id is used).
    /// </summary>
    public class StripeCardIn
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }

    /// <summary>
    /// The bank account object of a Stripe token posted by the payment page.
    /// </summary>
    public class StripeBankAccountIn
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
