/*
 * Entity for an invoice line item row, with an optional link to BillingInvoiceData through
 * InvoiceId and a RowVersion for optimistic concurrency. New items start with default times and
 * fixed service type and provider labels. The copying constructor maps an existing line item over
 * those defaults and then fixes the invoice id.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    [Table("BillingInvoiceLineItems")]
    public class BillingInvoiceLineItemData : IBillingInvoiceLineItemData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Nullable, so an item can be stored before it is attached to an invoice; the index is
        /// non-unique because many items share one invoice.
        /// </summary>
        [Index("IX_InvoiceId", IsUnique = false)]
        public long? InvoiceId { get; set; }

        [MaxLength()]
        public string Description { get; set; }
        public decimal Quantity { get; set; }
        [MaxLength(400)]
        public string Units { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Amount { get; set; }
        public string ServiceType { get; set; }
        public string Provider { get; set; }

        public long? MeteredResourcePricingDataId { get; set; }

        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime? UpdatedTime { get; set; }
        public DateTime? InvoiceAssociationTime { get; set; }

        [JsonIgnore]
        [ForeignKey("InvoiceId")]
        public virtual BillingInvoiceData Invoice { get; set; }

        /// <summary>
        /// Database-maintained row version that EF includes in update and delete conditions. A
        /// concurrent change to the same row makes SaveChanges fail with a concurrency exception.
        /// </summary>
        [Timestamp]
        public Byte[] RowVersion { get; set; }

        public BillingInvoiceLineItemData()
        {
            CreatedTime = DateTime.UtcNow;
            StartTime = SqlDateTime.MinValue.Value;
            EndTime = SqlDateTime.MinValue.Value;
            UpdatedTime = SqlDateTime.MinValue.Value;

            ServiceType = "Billing";
            Provider = "selbelix-billing";
        }

        /// <summary>
        /// The default constructor runs first, so fields that DataMapper.Map leaves alone keep
        /// their defaults. InvoiceId is assigned after mapping, so the given invoiceId replaces any
        /// value copied from data.
        /// </summary>
        public BillingInvoiceLineItemData(IBillingInvoiceLineItemData data, long invoiceId)
            : this()
        {
            DataMapper.Map(data, this);
            InvoiceId = invoiceId;
        }
    }
}
