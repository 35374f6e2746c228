/*
 * Carries one invoice line as strings for the gateway's hosted payment form. Each property is
 * marked as a read-only, non-editable text field whose name holds an {x} placeholder. The payment
 * service builds one set of these fields for each item, passing the item's position, and adds
 * their names to the signed field list.
 */
using SelbeLix.Payment.Contracts.Attributes;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.Payment.CyberSource.Interfaces;

namespace SelbeLix.Payment.CyberSource.DataContracts
{
    public class CyberSourcePaymentLineItem:ICyberSourcePaymentLineItem
    {
        [DisplayField(FieldName = "item_{x}_code", RenderType = RenderType.Readonly, FieldType = FieldType.Text, IsEditable = false)]
        public string Code { get; set; }

        [DisplayField(FieldName = "item_{x}_name", RenderType = RenderType.Readonly, FieldType = FieldType.Text, IsEditable = false)]
        public string Name { get; set; }

        [DisplayField(FieldName = "item_{x}_sku", RenderType = RenderType.Readonly, FieldType = FieldType.Text, IsEditable = false)]
        public string Sku { get; set; }

        [DisplayField(FieldName = "item_{x}_quantity", RenderType = RenderType.Readonly, FieldType = FieldType.Text, IsEditable = false)]
        public string Quantity { get; set; }

        [DisplayField(FieldName = "item_{x}_unit_price", RenderType = RenderType.Readonly, FieldType = FieldType.Text, IsEditable = false)]
        public string UnitPrice { get; set; }

        public CyberSourcePaymentLineItem()
        {
        }

        /// <summary>
        /// Values arrive already formatted as text: the quantity as a whole number and the unit
        /// price rounded to cents.
        /// </summary>
        public CyberSourcePaymentLineItem(string code, string name, string sku, string quantity, string unitPrice)
        {
            Code = code;
            Name = name;
            Sku = sku;
            Quantity = quantity;
            UnitPrice = unitPrice;
        }
    }
}
