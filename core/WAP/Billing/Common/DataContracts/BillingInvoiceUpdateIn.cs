/*
 * Input for updating one invoice, found by Id and SubscriptionId. It carries a new processing
 * status and line items, both as JSON text and as a list.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingInvoiceUpdateIn
    {
        public long Id { get; set; }

        public string SubscriptionId { get; set; }

        public string ProcessingStatusString { get; set; }

        public string InvoiceLineItemsJson { get; set; }

        public List<BillingInvoiceLineItemOut> InvoiceLineItems { get; set; }

        public DateTime InvoiceStartTime { get; set; }
    }
}
