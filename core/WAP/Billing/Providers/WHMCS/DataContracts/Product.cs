/*
 * Product shape whose short JSON keys pid, gid and paytype map onto readable property names, while
 * Name and CustomFields bind by their own names.
 */
namespace SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts
{
    using Newtonsoft.Json;

    #region Product Apis

    public class Product
    {
        [JsonProperty("pid")]
        public string Id { get; set; }

        [JsonProperty("gid")]
        public string ProductGroupId { get; set; }

        public string Name { get; set; }

        [JsonProperty("paytype")]
        public PaymentType PaymentType { get; set; }

        public CustomFields CustomFields { get; set; }
    }
    #endregion
}
