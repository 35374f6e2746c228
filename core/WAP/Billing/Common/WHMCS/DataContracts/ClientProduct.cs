/*
 * Describes one product a client holds, as read from JSON, with payment type, custom fields and
 * config options typed elsewhere in the billing code.
 */
using SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Common.WHMCS.DataContracts
{
    public class ClientProduct
    {
        [JsonProperty("orderid")]
        public string OrderId { get; set; }

        public string ClientId { get; set; }

        /// <summary>
        /// The JSON key pid fills Id while the key id fills ServiceId, so Id here is not the
        /// record's own id field.
        /// </summary>
        [JsonProperty("pid")]
        public string Id { get; set; }

        [JsonProperty("id")]
        public string ServiceId { get; set; }

        [JsonProperty("gid")]
        public string ProductGroupId { get; set; }

        public string Name { get; set; }

        public string GroupName { get; set; }

        public string PaymentMethod { get; set; }

        public string PaymentMethodName { get; set; }

        public string BillingCycle { get; set; }

        /// <summary>
        /// Amounts and dates stay strings as received, and no number or date parsing happens here.
        /// </summary>
        public string RecurringAmount { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// Read into the PaymentType enum, whose members are Free, OneTime and Recurring.
        /// </summary>
        [JsonProperty("paytype")]
        public PaymentType PaymentType { get; set; }

        public CustomFields CustomFields { get; set; }

        public ConfigOptions ConfigOptions { get; set; }

        public string Notes { get; set; }

        [JsonProperty("regdate")]
        public string RegistrationDate { get; set; }

        public string NextDueDate { get; set; }
    }
}
