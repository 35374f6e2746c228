/*
 * Carries one invoice's data for JSON output. It is built either empty or from a
 * BillingInvoiceOut, whose Id and Subscription_Id are copied in by name after DataMapper has
 * filled the other fields. Two read-only properties are computed from LineItems on every read.
 * LineItemsJson gives a serialized, semicolon-separated text. FinalBillableAmount gives a total
 * that never drops below zero.
 */
using SelbeLix.WAP.Common.Entities.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingInvoiceJsonOut
    {
        public BillingInvoiceJsonOut()
        {
            LineItems = new List<BillingInvoiceLineItemOut>();
        }

        public BillingInvoiceJsonOut(BillingInvoiceOut invoiceOut)
        {
            // DataMapper runs first. The two assignments after it then set InvoiceId and
            // SubscriptionId, because the source names them Id and Subscription_Id.
            DataMapper.Map(invoiceOut, this);
            InvoiceId = invoiceOut.Id;
            SubscriptionId = invoiceOut.Subscription_Id;
        }

        public long InvoiceId { get; set; }
        public string SubscriptionId { get; set; }
        public string AccountUserId { get; set; }
        public DateTime InvoiceStartTime { get; set; }
        public DateTime InvoiceEndTime { get; set; }
        public DateTime InvoiceCreatedTime { get; set; }
        public List<BillingInvoiceLineItemOut> LineItems { get; set; }
        public String LineItemsJson
        {
            get
            {
                // Every comma is replaced, including those inside string values. For example,
                // [{"A":1,"B":2}] becomes [{"A":1;"B":2}], so the text can no longer be parsed
                // back as JSON.
                if (LineItems != null)
                    return JsonConvert.SerializeObject(LineItems).Replace(',', ';');
                else
                    return null;
            }
        }
        public string ISOCurrencySymbol { get; set; }
        public string CurrencySymbol { set; get; }
        public decimal FinalBillableAmount
        {
            get
            {
                if (LineItems.Count == 0)
                    return decimal.Zero;
                else
                {
                    decimal billableAmt = LineItems.Sum(s => s.Amount);
                    // A negative sum is clamped. For example, amounts 5 and -8 sum to -3, and the
                    // result is 0.
                    if (billableAmt > decimal.Zero)
                        return billableAmt;
                    else
                        return decimal.Zero;
                }
            }
        }
    }
}
