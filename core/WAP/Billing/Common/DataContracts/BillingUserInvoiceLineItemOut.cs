using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// A line of a user invoice as the API shows and edits it: the stored fields, plus
    /// EditViewInvoiceLineItem, the description with units and period used in the edit view.
    /// </summary>
    public class BillingUserInvoiceLineItemOut : IBillingUserInvoiceLineItemData
    {
        public long Id { get; set; }

        public long? UserInvoiceId { get; set; }

        public string Description { get; set; }

        public string EditViewInvoiceLineItem { get; set; }

        public decimal Quantity { get; set; }

        public string Units { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal Amount { get; set; }

        public string ServiceType { get; set; }

        public string Provider { get; set; }

        public long? MeteredResourcePricingDataId { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public BillingUserInvoiceLineItemOut()
        {
        }

        public BillingUserInvoiceLineItemOut(IBillingUserInvoiceLineItemData lineItem)
        {
            if (lineItem != null)
            {
                DataMapper.Map<IBillingUserInvoiceLineItemData, BillingUserInvoiceLineItemOut>(lineItem, this);
            }
        }
    }
}
