/*
 * Ties a user and an invoice to a Stripe token id and its details.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class StripePaymentInfoIn
    {
        public string LoggedInUserId { get; set; }
        public long InvoiceId { get; set; }
        public string TokenId { get; set; }
        public StripeTokenIn StripeTokenIn { get; set; }
    }
}
