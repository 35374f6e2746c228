/*
 * Shapes for an invoice's line items. Every field, amount and taxed included, is a string, so any
 * numeric use needs parsing first.
 */
namespace SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts
{
    using System.Collections.Generic;

    public class InvoiceLineItem
    {
        public string id { get; set; }

        public string type { get; set; }

        public string relid { get; set; }

        public string description { get; set; }

        public string amount { get; set; }

        public string taxed { get; set; }
    }

    public class InvoiceLineItems
    {
        public List<InvoiceLineItem> item { get; set; }
    }
}
