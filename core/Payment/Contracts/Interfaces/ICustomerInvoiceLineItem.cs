/*
 * Describes one invoice line as mutable properties: item name, SKU, provider, quantity with its
 * units, unit price, period and amount.
 */
namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface ICustomerInvoiceLineItem
    {
        string Name { get; set; }

        string Sku { get; set; }

        string Provider { get; set; }

        decimal Quantity { get; set; }

        decimal UnitPrice { get; set; }

        string QuantityUnits { get; set; }

        string Period { get; set; }

        decimal Amount { get; set; }
    }
}
