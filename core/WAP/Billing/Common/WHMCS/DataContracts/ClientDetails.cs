/*
 * Holds a client's profile as read by Newtonsoft.Json, mapping lowercase and underscored JSON keys
 * such as firstname and currency_code onto these properties.
 */
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Common.WHMCS.DataContracts
{
    public class ClientDetails
    {
        public string Id { get; set; }

        public string Email { get; set; }

        [JsonProperty("firstname")]
        public string FirstName { get; set; }

        [JsonProperty("lastname")]
        public string LastName { get; set; }

        public string FullName
        {
            // Joins first and last name with a space and trims, so a missing part leaves no stray
            // space, and both null give an empty string.
            get { return string.Format("{0} {1}", FirstName, LastName).Trim(); }
        }

        [JsonProperty("currency")]
        public string CurrencyId { get; set; }

        [JsonProperty("currency_code")]
        public string CurrencyCode { get; set; }

        public string DefaultGateway { get; set; }

        public string Status { get; set; }

        public string Password { get; set; }
    }
}
