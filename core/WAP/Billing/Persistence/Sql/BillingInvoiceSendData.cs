namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;

    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// Billing Invoice Send Info Data entity
    /// </summary>
    [Table("BillingInvoiceSendInfos")]
    public class BillingInvoiceSendData :
        IBillingInvoiceSendData
    {
        /// <summary>
        /// Gets or sets the invoice identifier.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [Key]
        public long InvoiceId { get; set; }

        /// <summary>
        /// Gets or sets the send status.
        /// </summary>
        public InvoiceSendStatusEnum SendStatus { get; set; }

        /// <summary>
        /// Gets or sets the invoice send created time.
        /// </summary>
        public DateTime InvoiceSendCreatedTime { get; set; }

        /// <summary>
        /// Gets or sets the send attempted time.
        /// </summary>
        public DateTime SendAttemptedTime { get; set; }

        /// <summary>
        /// Gets or sets the send completed time.
        /// </summary>
        public DateTime SendCompletedTime { get; set; }

        /// <summary>
        /// Gets or sets the send result messages.
        /// </summary>
        public string SendResultMessages { get; set; }

        /// <summary>
        /// Gets or sets the exception.
        /// </summary>
        /// <value>
        /// The exception.
        /// </value>
        public string Exception { get; set; }

        /// <summary>
        /// Gets or sets the external invoice provider.
        /// </summary>
        [MaxLength(1000)]
        public string ExternalInvoiceProvider { get; set; }

        /// <summary>
        /// Gets or sets the external customer id.
        /// </summary>
        [MaxLength(128)]
        public string ExternalClientId { get; set; }

        /// <summary>
        /// Gets or sets the external invoice result id.
        /// </summary>
        [MaxLength(128)]
        public string ExternalInvoiceResultId { get; set; }

        /// <summary>
        /// Gets the invoice.
        /// </summary>
        [ForeignKey("InvoiceId")]
        public virtual BillingInvoiceData Invoice { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BillingInvoiceSendData"/> class.
        /// </summary>
        public BillingInvoiceSendData()
        {
            // Created time is set in UTC when the entity is built.
            this.InvoiceSendCreatedTime = DateTime.UtcNow;
            // SqlDateTime minimum marks "not yet attempted" and keeps the value inside the SQL
            // datetime range.
            this.SendAttemptedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.SendCompletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BillingInvoiceSendData"/> class.
        /// </summary>
        /// <param name="data">The data.</param>
        public BillingInvoiceSendData(IBillingInvoiceSendData data)
            : this()
        {
            // Runs after the defaults from this(), so unmapped times keep their minimum values.
            DataMapper.Map(data, this);
        }
    }
}
