/*
 * Billing and shipping contact details for a tenant profile update, with currency, invoice mode
 * and referral.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class TenantBasicProfileUpdateIn
    {
        private string _billingEmailAddress;

        public bool IsInvoiceManual { get; set; }

        public string BillingFirstName { get; set; }

        public string BillingLastName { get; set; }

        public string BillingCompany { get; set; }

        public string BillingAddress1 { get; set; }

        public string BillingAddress2 { get; set; }

        public string BillingCity { get; set; }

        public string BillingState { get; set; }

        public string BillingPostalCode { get; set; }

        /// <summary>
        /// Not nullable, so it defaults to 0 when absent. ShippingCountryId is nullable.
        /// </summary>
        public long BillingCountryId { get; set; }

        public string BillingPhoneNumber { get; set; }

        public string BillingFaxNumber { get; set; }

        /// <summary>
        /// The value is stored in lowercase under the invariant culture, and null becomes an empty
        /// string, so the getter never returns null. ShippingEmailAddress is stored as given.
        /// </summary>
        public string BillingEmailAddress
        {
            get { return _billingEmailAddress; }
            set
            {
                _billingEmailAddress = value != null ? value.ToLowerInvariant() : string.Empty;
            }
        }

        public string CurrencyCode { get; set; }

        public string ShippingFirstName { get; set; }
        
        public string ShippingLastName { get; set; }

        public string ShippingCompany { get; set; }

        public string ShippingAddress1 { get; set; }

        public string ShippingAddress2 { get; set; }

        public string ShippingCity { get; set; }

        public string ShippingState { get; set; }

        public string ShippingPostalCode { get; set; }

        public long? ShippingCountryId { get; set; }

        public string ShippingPhoneNumber { get; set; }

        public string ShippingEmailAddress { get; set; }

        public string ReferredBy { get; set; }
    }
}
