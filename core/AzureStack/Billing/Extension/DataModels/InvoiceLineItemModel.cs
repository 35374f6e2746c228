using System;
using Microsoft.Portal.TypeMetadata;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    /// <summary>
    /// One invoice line as shown in the portal, mapped from the backend contract.
    /// </summary>
    [TypeMetadataModel(typeof(InvoiceLineItemModel), "BillingExtension.DataModels")]
    public class InvoiceLineItemModel : IBillingInvoiceLineItemData
    {
        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        public long Id  { get; set; }

        /// <summary>
        /// Gets or Sets InvoiceId
        /// </summary>
        public long? InvoiceId  { get; set; }

        /// <summary>
        /// Gets or Sets Description
        /// </summary>
        public string Description  { get; set; }

        /// <summary>
        /// Gets or Sets Quantity
        /// </summary>
        public decimal Quantity  { get; set; }

        /// <summary>
        /// Gets or Sets Units
        /// </summary>
        public string Units  { get; set; }

        /// <summary>
        /// Gets or Sets UnitPrice
        /// </summary>
        public decimal UnitPrice  { get; set; }

        /// <summary>
        /// Gets or Sets Amount
        /// </summary>
        public decimal Amount  { get; set; }

        /// <summary>
        /// Gets or Sets ServiceType
        /// </summary>
        public string ServiceType  { get; set; }

        /// <summary>
        /// Gets or Sets Provider
        /// </summary>
        public string Provider  { get; set; }

        /// <summary>
        /// Gets or Sets MeteredResourcePricingDataId
        /// </summary>
        public long? MeteredResourcePricingDataId { get; set; }

        public DateTime? StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public string ISOCurrencySymbol { get; set; }

        public string CurrencySymbol { get; set; }

        public InvoiceLineItemModel()
        {

        }

        /// <summary>
        /// Copies matching members from the source, then trims numbers for display.
        /// </summary>
        public InvoiceLineItemModel(BillingInvoiceLineItemOut src)
        {
            DataMapper.Map<BillingInvoiceLineItemOut, InvoiceLineItemModel>(src, this);

            // Rounds to four places after mapping, so the raw source precision is never kept;
            // 1.234567 becomes 1.2346.
            this.Quantity = this.Quantity.RoundDecimal(4);
            this.UnitPrice = this.UnitPrice.RoundDecimal(4);
            this.Amount = this.Amount.RoundDecimal(4);
        }
    }
}
