namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// One row of the cost summary on a custom invoice PDF: description, quantity with its units
    /// (empty for tax rows), unit price and amount.
    /// </summary>
    public class InvoiceCostSummary
    {
        public string Description { get; set; }

        public string Quantity { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal Amount { get; set; }
    }
}
