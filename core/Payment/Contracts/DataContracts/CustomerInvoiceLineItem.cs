/*
 * Mutable invoice line record. Amount is stored on its own rather than computed from Quantity and
 * UnitPrice, and nothing here ties the three together.
 */
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.Contracts.DataContracts
{
    public class CustomerInvoiceLineItem : ICustomerInvoiceLineItem
    {
        public string Name { get; set; }

        public string Sku { get; set; }

        public string Provider { get; set; }

        public decimal Quantity { get; set; }

        public decimal UnitPrice { get; set; }

        public string QuantityUnits { get; set; }

        public string Period { get; set; }

        public decimal Amount { get; set; }

        public CustomerInvoiceLineItem()
        {
        }
    }
}
