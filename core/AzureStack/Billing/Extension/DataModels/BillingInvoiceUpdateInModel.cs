using System;
using System.Collections.Generic;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    /// <summary>
    /// Incoming invoice edit; the line items arrive as a JSON string as well as a list, and the two
    /// may not agree.
    /// </summary>
    [TypeMetadataModel(typeof(BillingInvoiceUpdateInModel), "BillingExtension.DataModels")]
    public class BillingInvoiceUpdateInModel
    {
        /// <summary>
        /// Gets or Sets Id
        /// </summary>
        public long Id  { get; set; }

        /// <summary>
        /// Gets or Sets SubscriptionId
        /// </summary>
        public string SubscriptionId  { get; set; }

        /// <summary>
        /// Gets or Sets ProcessingStatusString
        /// </summary>
        public string ProcessingStatusString  { get; set; }

        /// <summary>
        /// Gets or Sets InvoiceLineItemsJson
        /// </summary>
        public string InvoiceLineItemsJson  { get; set; }

        /// <summary>
        /// Gets or Sets InvoiceLineItems
        /// </summary>
        public List<InvoiceLineItemModel> InvoiceLineItems  { get; set; }

        /// <summary>
        /// Gets or Sets InvoiceStartTime
        /// </summary>
        public DateTime InvoiceStartTime  { get; set; }

        /// <summary>
        /// Starts the list empty so callers can add items without a null check.
        /// </summary>
        public BillingInvoiceUpdateInModel()
        {
            this.InvoiceLineItems = new List<InvoiceLineItemModel>();
        }
    }
}
