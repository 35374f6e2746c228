/*
 * Declares the fields of a request that updates a profile. It has the same first ten access,
 * signing and transaction fields as the create request and the same endpoint URL, with a payment
 * token in place of amount, currency and address fields.
 */
namespace SelbeLix.Payment.CyberSource.Interfaces
{
    public interface ICyberSourceProfileUpdateRequest
    {
        string AccessKey { get; set; }

        string MerchantProfileId { get; set; }

        string TransactionUniqueId { get; set; }

        string SignedFieldNames { get; set; }

        string Signature { get; set; }

        string UnSignedFieldNames { get; set; }

        string SignedDateTime { get; set; }

        string Locale { get; set; }

        string TransactionType { get; set; }

        string ReferenceNumber { get; set; }

        string PaymentToken { get; set; }

        /// <summary>
        /// AllowPaymentTokenUpdate is the only member here that is not a string.
        /// </summary>
        bool AllowPaymentTokenUpdate { get; set; }

        string OverrideCustomReceiptPage { get; set; }

        string EndPointUrl { get; set; }
    }
}
