/*
 * One invoice line item as sent out, carrying the quantity, unit price, amount, service and
 * provider details and an optional billing period. It can be built empty, or filled from any
 * IBillingInvoiceLineItemData through DataMapper.
 */
using System;
using SelbeLix.WAP.Billing.Common.SharedUtils;
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingInvoiceLineItemOut : IBillingInvoiceLineItemData
    {
        public long Id { get; set; }

        public long? InvoiceId { get; set; }

        public string Description { get; set; }

        public string EditViewInvoiceLineItem { get; set; }

        public decimal Quantity { get; set; }

        public string Units { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal Amount { get; set; }

        public string ServiceType { get; set; }

        public string Provider { get; set; }

        /// <summary>
        /// Nullable because a line need not point to metered pricing data.
        /// </summary>
        public long? MeteredResourcePricingDataId { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public BillingInvoiceLineItemOut()
        { 
        }

        /// <summary>
        /// Fills this instance from the source through DataMapper.Map. With a null source the
        /// object keeps its default values and no exception is raised.
        /// </summary>
        public BillingInvoiceLineItemOut(IBillingInvoiceLineItemData invoiceLineItems)
        {
            if (invoiceLineItems != null)
            {
                DataMapper.Map<IBillingInvoiceLineItemData, BillingInvoiceLineItemOut>(invoiceLineItems, this);
            }
        }
    }
}
