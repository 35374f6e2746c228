/*
 * Describes one order line, with quantity and unit price held as strings.
 */
namespace SelbeLix.Payment.CyberSource.Interfaces
{
    public interface ICyberSourcePaymentLineItem
    {
        string Code { get; set; }
        string Name { get; set; }
        string Sku { get; set; }
        string Quantity { get; set; }
        string UnitPrice { get; set; }
    }
}
