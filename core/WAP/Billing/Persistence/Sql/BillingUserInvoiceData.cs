/*
 * Entity for a per-user invoice in BillingUserInvoices, holding processing, FTP transfer, payment
 * and notification statuses, currency details and balances. Its line items are
 * BillingUserInvoiceLineItemData rows whose UserInvoice navigation points back here. Both the line
 * items and the send data are also exposed through interface-typed properties. Each status enum is
 * written to its own string column, and two helpers total the line items and map a text
 * description of each item to its amount.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;
using System.Linq;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    [Table("BillingUserInvoices")]
    public class BillingUserInvoiceData : IBillingUserInvoiceData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [MaxLength(400)]//Upto 400 characters assumed for subscriptionId
        [Index("AccountUserId", IsUnique = false)]
        public string AccountUserId { get; set; }

        public DateTime InvoiceStartTime { get; set; }

        public DateTime InvoiceEndTime { get; set; }

        public DateTime InvoiceCreatedTime { get; set; }

        public InvoiceProcessingStatusEnum ProcessingStatus { get; set; }

        public InvoiceProcessingStatusEnum ProcessingToFtpServerStatus { get; set; }

        public InvoicePaymentStatusEnum PaymentStatus { get; set; }

        public InvoiceNotificationStatusEnum NotificationStatus { get; set; }

        public bool IsNotifiedToUser { get; set; }

        public string Messages { get; set; }

        /// <summary>
        /// Not stored in the database; the default constructor starts it as an empty dictionary.
        /// </summary>
        [NotMapped]
        public IDictionary<string, string> SubscriptionProperties { get; set; }

        [MaxLength(20)]
        public string ISOCurrencySymbol { get; set; }

        [MaxLength(10)]
        public string CurrencySymbol { get; set; }

        /// <summary>
        /// Gets or sets PreviousBalance.
        /// For New Invoice PreviousBalance is total-of-unpaid-invoices + latepaymentfees
        /// </summary>
        public decimal PreviousBalance { get; set; }
        /// <summary>
        /// Gets or sets LatePaymentFee. Please ignore.
        /// </summary>
        public decimal LatePaymentFee { get; set; }

        [JsonIgnore]
        public virtual BillingInvoiceSendData SendData { get; set; }
        /// <summary>
        /// Interface views over the navigation properties that return the same objects rather than
        /// copies.
        /// </summary>
        public IBillingInvoiceSendData InvoiceSendData { get { return SendData; } }

        [JsonIgnore]
        [InverseProperty("UserInvoice")]

        public virtual List<BillingUserInvoiceLineItemData> UserLineItems { get; set; }
        public IEnumerable<IBillingUserInvoiceLineItemData> UserInvoiceLineItems
        {
            get { return UserLineItems; }
        }

        [Timestamp]
        public Byte[] RowVersion { get; set; }

        /// <summary>
        /// Start and end times default to SqlDateTime.MinValue so unset values fit a SQL datetime
        /// column.
        /// </summary>
        public BillingUserInvoiceData()
        {
            InvoiceCreatedTime = DateTime.UtcNow;
            InvoiceStartTime = SqlDateTime.MinValue.Value;
            InvoiceEndTime = SqlDateTime.MinValue.Value;
            SubscriptionProperties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Both mapping constructors apply the defaults first, then DataMapper.Map overlays values
        /// from either a user invoice contract or a general invoice contract.
        /// </summary>
        public BillingUserInvoiceData(IBillingUserInvoiceData data) : this()
        {
            DataMapper.Map(data, this);
        }

        public BillingUserInvoiceData(IBillingInvoiceData data)
            : this()
        {
            DataMapper.Map(data, this);
        }

        /// <summary>
        /// Requires UserLineItems to be loaded or assigned, since a new instance leaves it null.
        /// The method sums Amount across all items and clamps a negative total to zero: amounts 50
        /// and -80 sum to -30, which is returned as 0.
        /// </summary>
        public decimal GetCurrentUserInvoiceTotal()
        {
            if (this.UserLineItems.Count == 0)
            {
                return 0;
            }

            decimal result = this.UserLineItems.Sum(s => s.Amount);

            return result > 0 ? result : 0;
        }

        /// <summary>
        /// Each key joins the description, the quantity with its units, and the start and end dates
        /// on separate lines. Every item must have StartTime and EndTime set. No two items may
        /// produce the same key text, or Add throws because dictionary keys must be unique.
        /// </summary>
        public Dictionary<string, decimal> GetUserLineItemsDict()
        {
            var invoiceItemsDict = new Dictionary<string, decimal>();
            foreach (var item in this.UserInvoiceLineItems)
            {
                string key = string.Format("{0}\n" +
                                            "Units:{1} {2}\n",
                    item.Description,
                    item.Quantity, item.Units) +
                            string.Format("Period: {0} - {1}",
                    item.StartTime.Value.Date, item.EndTime.Value.Date);

                var amount = item.Amount;

                invoiceItemsDict.Add(key, amount);
            }

            return invoiceItemsDict;
        }

        /// <summary>
        /// The empty setter lets EF map the column while the value always comes from
        /// ProcessingStatus; any value read back from the database is discarded. The three
        /// properties below follow the same pattern.
        /// </summary>
        [MaxLength(128)]
        public string ProcessingStatusString { get { return this.ProcessingStatus.ToString(); } set { } }

        [MaxLength(128)]
        public string ProcessingToFtpServerStatusString { get { return this.ProcessingToFtpServerStatus.ToString(); } set { } }

        [MaxLength(128)]
        public string PaymentStatusString { get { return this.PaymentStatus.ToString(); } set { } }

        [MaxLength(128)]
        public string NotificationStatusString { get { return this.NotificationStatus.ToString(); } set { } }
    }
}
