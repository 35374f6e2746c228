/*
 * Entity for a line item on a per-user invoice, with the same fields as an invoice line item but
 * linked through UserInvoiceId to BillingUserInvoiceData. The UserLineItems collection on that
 * class lists these rows. The copying constructor builds one from a general invoice line item so
 * items can be carried onto a user invoice.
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
    [Table("BillingUserInvoiceLineItems")]
    public class BillingUserInvoiceLineItemData : IBillingUserInvoiceLineItemData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Nullable and non-uniquely indexed, so many line items can point to one user invoice.
        /// </summary>
        [Index("IX_UserInvoiceId", IsUnique = false)]
        public long? UserInvoiceId { get; set; }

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

        [JsonIgnore]
        [ForeignKey("UserInvoiceId")]
        public virtual BillingUserInvoiceData UserInvoice { get; set; }

        /// <summary>
        /// Database-maintained row version, so concurrent edits to the same row cause a concurrency
        /// failure on save.
        /// </summary>
        [Timestamp]
        public Byte[] RowVersion { get; set; }

        /// <summary>
        /// Creation time is the current UTC time and the other times start at SqlDateTime.MinValue;
        /// service type and provider get fixed labels unless mapping replaces them.
        /// </summary>
        public BillingUserInvoiceLineItemData()
        {
            CreatedTime = DateTime.UtcNow;
            StartTime = SqlDateTime.MinValue.Value;
            EndTime = SqlDateTime.MinValue.Value;
            UpdatedTime = SqlDateTime.MinValue.Value;

            ServiceType = "Billing";
            Provider = "selbelix-billing";
        }

        /// <summary>
        /// The invoiceId argument becomes UserInvoiceId. MeteredResourcePricingDataId is assigned
        /// explicitly after mapping, so it always equals the source item's value.
        /// </summary>
        public BillingUserInvoiceLineItemData(IBillingInvoiceLineItemData data, long invoiceId)
            : this()
        {
            DataMapper.Map(data, this);
            UserInvoiceId = invoiceId;
            MeteredResourcePricingDataId = data.MeteredResourcePricingDataId;
        }
    }
}
