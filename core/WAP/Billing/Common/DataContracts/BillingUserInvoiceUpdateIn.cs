/*
 * Input for updating an invoice, given by Id: its processing status as text, its user line items
 * and its start time.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingUserInvoiceUpdateIn
    {
        public long Id { get; set; }
        public string ProcessingStatusString { get; set; }
        public List<BillingUserInvoiceLineItemOut> UserInvoiceLineItems { get; set; }
        public DateTime InvoiceStartTime { get; set; }
    }
}
