namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// The outcome of paying an invoice through Stripe: the charge's fields (mapped by name), or
    /// Paid false with the failure when the charge could not be made.
    /// </summary>
    public class StripePaymentInfoOut
    {
        public string Id { get; set; }
        public int Amount { get; set; }
        public string Currency { get; set; }
        public bool Paid { get; set; }
        public string Status { get; set; }
        public string FailureCode { get; set; }
        public string FailureMessage { get; set; }
        public string BalanceTransactionId { get; set; }
    }
}
