/*
 * Deserialization shapes for a client's credit listing. The response's credits object holds its
 * entries under a "credit" key, which CreditsList maps onto Items, and each entry is a CreditItem.
 */
namespace SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts
{
    using System.Collections.Generic;
    using Newtonsoft.Json;

    public class ClientCreditsResult : GenericResult
    {
        public string ClientId { get; set; }

        public int TotalResults { get; set; }

        public CreditsList Credits { get; set; }
    }

    public class CreditItem
    {
        public string id { get; set; }

        public string date { get; set; }

        public string description { get; set; }

        /// <summary>
        /// amount is the only numeric field here; every other credit field stays a string as
        /// received.
        /// </summary>
        public decimal amount { get; set; }

        public string relid { get; set; }
    }

    public class CreditsList
    {
        [JsonProperty("credit")]
        public List<CreditItem> Items { get; set; }
    }
}
