namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// The outcome of a Stripe charge for an invoice, mapped by name from the charge.
    /// </summary>
    public class StripePaymentInfoOut
    {
        public string Id { get; set; }
        public bool Paid { get; set; }
        public string Status { get; set; }
        public string FailureCode { get; set; }
        public string FailureMessage { get; set; }
    }
}
