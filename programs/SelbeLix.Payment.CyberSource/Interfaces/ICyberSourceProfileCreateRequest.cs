/*
 * Declares the fields of a request that creates a CyberSource profile, every member a string with
 * a getter and setter. The fields cover access and signing values, transaction identity, amount
 * and currency, separate billing and shipping contact details, and the endpoint URL the request
 * targets.
 */
namespace SelbeLix.Payment.CyberSource.Interfaces
{
    public interface ICyberSourceProfileCreateRequest
    {
        string AccessKey { get; set; }

        string MerchantProfileId { get; set; }

        string TransactionUniqueId { get; set; }

        /// <summary>
        /// SignedFieldNames and UnSignedFieldNames are plain strings, so how names are joined and
        /// which properties go in each set is left to the code that fills them in.
        /// </summary>
        string SignedFieldNames { get; set; }

        string Signature { get; set; }

        string UnSignedFieldNames { get; set; }

        string SignedDateTime { get; set; }

        string Locale { get; set; }

        string TransactionType { get; set; }

        string ReferenceNumber { get; set; }

        /// <summary>
        /// Amount is text rather than a number, so its format and decimal places come from the
        /// caller and not from this contract.
        /// </summary>
        string Amount { get; set; }

        string Currency { get; set; }

        string BillingFirstName { get; set; }

        string BillingLastName { get; set; }

        string BillingCompany { get; set; }

        string BillingAddress1 { get; set; }

        string BillingAddress2 { get; set; }

        string BillingCity { get; set; }

        string BillingState { get; set; }

        string BillingPostalCode { get; set; }

        string BillingCountryCode { get; set; }

        string BillingPhoneNumber { get; set; }

        string BillingEmailAddress { get; set; }

        /// <summary>
        /// Shipping fields mirror the billing fields one for one, from first name to email address;
        /// nothing here copies or links one set to the other.
        /// </summary>
        string ShippingFirstName { get; set; }

        string ShippingLastName { get; set; }

        string ShippingCompany { get; set; }

        string ShippingAddress1 { get; set; }

        string ShippingAddress2 { get; set; }

        string ShippingCity { get; set; }

        string ShippingState { get; set; }

        string ShippingPostalCode { get; set; }

        string ShippingCountryCode { get; set; }

        string ShippingPhoneNumber { get; set; }

        string ShippingEmailAddress { get; set; }

        string EndPointUrl { get; set; }
    }
}
