/*
 * Records the state of sending one invoice outward: status, timestamps, external identifiers,
 * result messages and exception text, and it can be filled from any IBillingInvoiceSendData.
 */
using System;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingInvoiceSendInfo :IBillingInvoiceSendData
    {
        public BillingInvoiceSendInfo()
        {
        }

        /// <summary>
        /// A null source is skipped, leaving every property at its default: SendStatus at the
        /// enum's zero value and the three DateTimes at DateTime.MinValue.
        /// </summary>
        public BillingInvoiceSendInfo(IBillingInvoiceSendData invoiceSendData)
        {
            if (invoiceSendData != null)
            {
                DataMapper.Map(invoiceSendData, this);
            }
        }
        public long InvoiceId { get; set; }

        public InvoiceSendStatusEnum SendStatus { get; set; }

        public DateTime InvoiceSendCreatedTime { get; set; }

        public DateTime SendAttemptedTime { get; set; }

        public DateTime SendCompletedTime { get; set; }

        public string ExternalInvoiceProvider { get; set; }

        public string ExternalClientId { get; set; }

        public string ExternalInvoiceResultId { get; set; }

        public string SendResultMessages { get; set; }

        public string Exception { get; set; }
    }
}
