namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// One row of the per-subscription summary on a custom invoice PDF: the subscription, the
    /// line description, quantity with its units, unit price and amount.
    /// </summary>
    public class InvoiceSubscriptionSummary
    {
        public string SubscriptionId { get; set; }

        public string SubscriptionName { get; set; }

        public string Description { get; set; }

        public string Quantity { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal Amount { get; set; }
    }
}
