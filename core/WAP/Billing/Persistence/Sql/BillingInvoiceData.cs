namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.DataContracts;

    using Newtonsoft.Json;

    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq;
    using System;

    /// <summary>
    /// Operations Database Entity to represent BillingInvoices table
    /// </summary>
    [Table("BillingInvoices")]
    public class BillingInvoiceData : 
        IBillingInvoiceData
    {
        /// <summary>
        /// Gets or sets the unique identifier
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Gets or sets the subscription identifier.
        /// </summary>
        [Required]
        [MaxLength(128)]
        [Index("IX_SubscriptionId", IsUnique = false)]
        public string SubscriptionId { get; set; }

        /// <summary>
        /// Gets or sets the account user id.
        /// </summary>
        [MaxLength(400)]
        public string AccountUserId { get; set; }

        /// <summary>
        /// Gets or sets the name of the subscription.
        /// </summary>
        /// <value>
        /// The name of the subscription.
        /// </value>
        [MaxLength(128)]
        public string SubscriptionName { get; set; }

        /// <summary>
        /// Gets or sets the invoice start time.
        /// </summary>
        public DateTime InvoiceStartTime { get; set; }

        /// <summary>
        /// Gets or sets the invoice end time.
        /// </summary>
        public DateTime InvoiceEndTime { get; set; }

        /// <summary>
        /// Gets or sets the invoice created time.
        /// </summary>
        public DateTime InvoiceCreatedTime { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates if user invoices are grouped.
        /// </summary>
        public bool IsUserInvoicesGrouped { get; set; }
        
        /// <summary>
        /// Gets or sets the processing status.
        /// </summary>
        /// <value>
        /// The processing status.
        /// </value>
        public InvoiceProcessingStatusEnum ProcessingStatus { get; set; }

        /// <summary>
        /// Gets or sets the processing to FTP server status.
        /// </summary>
        public InvoiceProcessingStatusEnum ProcessingToFtpServerStatus { get; set; }

        /// <summary>
        /// Gets or sets the payment status.
        /// </summary>
        /// <value>
        /// The payment status.
        /// </value>
        public InvoicePaymentStatusEnum PaymentStatus { get; set; }

        /// <summary>
        /// Gets or sets the notification status.
        /// </summary>
        /// <value>
        /// The notification status.
        /// </value>
        public InvoiceNotificationStatusEnum NotificationStatus { get; set; }

        /// <summary>
        /// Gets or sets the messages.
        /// </summary>
        /// <value>
        /// The messages.
        /// </value>
        public string Messages { get; set; }

        /// <summary>
        /// Gets or sets the previous balance.
        /// </summary>
        /// <value>
        /// The previous balance.
        /// </value>
        public decimal PreviousBalance { get; set; }

        /// <summary>
        /// Gets or sets the late payment fee.
        /// </summary>
        /// <value>
        /// The late payment fee.
        /// </value>
        public decimal LatePaymentFee { get; set; }

        /// <summary>
        /// Gets or sets the reported line items dictionary.
        /// </summary>
        [Column("ReportedLineItems")]
        public IDictionary<string, decimal> ReportedLineItemsDict { get; set; }

        /// <summary>
        /// Gets or sets a value that indicates if invoice has been notified to user.
        /// </summary>
        public bool IsNotifiedToUser { get; set; }

        /// <summary>
        /// Gets or sets the subscription properties.
        /// </summary>
        [NotMapped]
        public IDictionary<string, string> SubscriptionProperties { get; set; }

        /// <summary>
        /// Gets or sets the iso currency symbol.
        /// </summary>
        [MaxLength(20)]
        public string ISOCurrencySymbol { get; set; }

        /// <summary>
        /// Gets or sets the currency symbol.
        /// </summary>
        [MaxLength(10)]
        public string CurrencySymbol { get; set; }

        /// <summary>
        /// Gets the invoice send data.
        /// </summary>
        [InverseProperty("Invoice")]
        public virtual BillingInvoiceSendData SendData { get; set; }

        /// <summary>
        /// Gets the invoice send data.
        /// </summary>
        public IBillingInvoiceSendData InvoiceSendData
        {
            // Exposes the navigation entity through its contract interface; it is null when no
            // send row exists or it has not been loaded.
            get
            {
                return this.SendData;
            }
        }

        /// <summary>
        /// Gets the invoice line items.
        /// </summary>
        /// <value>
        /// The invoice line items.
        /// </value>
        [JsonIgnore]
        [InverseProperty("Invoice")]
        public virtual List<BillingInvoiceLineItemData> LineItems { get; set; }

        /// <summary>
        /// Gets the invoice line items.
        /// </summary>
        /// <value>
        /// The invoice line items.
        /// </value>
        public IEnumerable<IBillingInvoiceLineItemData> InvoiceLineItems
        {
            get
            {
                // The same list is exposed as an interface sequence and may be null when not
                // loaded.
                return this.LineItems;
            }
        }

        /// <summary>
        /// Timestamp for concurrency checks on records
        /// </summary>
        [Timestamp]
        public byte[] RowVersion { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BillingInvoiceData"/> class.
        /// </summary>
        public BillingInvoiceData()
        {
            // Created time is set in UTC at construction, so the copy constructor overwrites it
            // only when the mapper copies a value.
            this.InvoiceCreatedTime = DateTime.UtcNow;
            // SqlDateTime minimum stands in for "not set" because a SQL datetime column rejects
            // DateTime.MinValue.
            this.InvoiceStartTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.InvoiceEndTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            // This dictionary is NotMapped and not stored, so it is empty again after each load.
            this.SubscriptionProperties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BillingInvoiceData"/> class.
        /// </summary>
        public BillingInvoiceData(IBillingInvoiceData data)
            : this()
        {
            // Runs after the defaults from this(), so values the mapper does not copy keep those
            // defaults.
            DataMapper.Map(data, this);
        }

        /// <summary>
        /// Gets the current invoice total.
        /// </summary>
        /// <returns>The current invoice total amount</returns>
        public decimal GetCurrentInvoiceTotal()
        {
            // Throws when LineItems is null, that is, when it was never set or not loaded.
            if (this.LineItems.Count == 0)
            {
                return decimal.Zero;
            }
            // Credits and other negative amounts are summed in with the charges.
            var amount = this.LineItems.Sum(s => s.Amount);

            // A net credit or zero total is reported as zero, never as a negative amount.
            if (amount > 0)
            {
                return amount;
            }
            return decimal.Zero;
        }

        #region " Private Members "

        /// <summary>
        /// Gets or sets the processing status string.
        /// </summary>
        /// <value>
        /// The processing status string.
        /// </value>
        [MaxLength(128)]
        public string ProcessingStatusString
        {
            // A read-only mirror of ProcessingStatus for the text column; the empty setter ignores
            // stored values.
            get
            {
                return this.ProcessingStatus.ToString();
            }

            // Don't use this method.  Use ProcessingStatus property.  
            // This is being left here for maintaining backward compatibility. 
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the processing to FTP server status string.
        /// </summary>
        /// <value>
        /// The processing to FTP server status string.
        /// </value>
        [MaxLength(128)]
        public string ProcessingToFtpServerStatusString
        {
            // A read-only mirror written to the column; loading does not restore the enum from
            // this text.
            get
            {
                return this.ProcessingToFtpServerStatus.ToString();
            }

            // Don't use this method.  Use ProcessingToFtpServerStatus property.  
            // This is being left here for maintaining backward compatibility. 
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the payment status string.
        /// </summary>
        /// <value>
        /// The payment status string.
        /// </value>
        [MaxLength(128)]
        public string PaymentStatusString
        {
            // Only written to the database; PaymentStatus is loaded from its own column.
            get
            {
                return this.PaymentStatus.ToString();
            }

            // Don't use this method.  Use PaymentStatus property.  
            // This is being left here for maintaining backward compatibility. 
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the notification status string.
        /// </summary>
        /// <value>
        /// The notification status string.
        /// </value>
        [MaxLength(128)]
        public string NotificationStatusString
        {
            // The stored text is ignored when a row is loaded; NotificationStatus holds the value.
            get
            {
                return this.NotificationStatus.ToString();
            }

            // Don't use this method.  Use NotificationStatus property.  
            // This is being left here for maintaining backward compatibility. 
            set
            {
            }
        }

        /// <summary>
        /// Gets or sets the reported line items json.
        /// </summary>
        /// <value>
        /// The reported line items json.
        /// </value>
        public string ReportedLineItemsJson
        {
            get
            {
                // A null dictionary is stored as an empty string, not NULL.
                if (this.ReportedLineItemsDict != null)
                {
                    return JsonConvert.SerializeObject(this.ReportedLineItemsDict);
                }

                return string.Empty;
            }

            set
            {
                // An empty or NULL column leaves the dictionary unchanged, null by default.
                // Malformed JSON or a non-numeric value throws.
                if (!string.IsNullOrEmpty(value))
                {
                    this.ReportedLineItemsDict =
                        JsonConvert.DeserializeObject<Dictionary<string, decimal>>(value);
                }
            }
        }
        #endregion
    }
}
