namespace SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration
{
    /// <summary>
    /// Service type of the invoice's own charges and credits (the plan credits applier writes it as "Billing").
    /// </summary>
    internal static class InvoiceLineItem_DetailTypes
    {
        public const string Billing = "Billing";
    }

    /// <summary>
    /// Provider of the invoice's own line items, as the invoice repositories read it back.
    /// </summary>
    internal static class InvoiceLineItem_Sources
    {
        public const string SelbeLixBilling = "selbelix-billing";
    }
}
