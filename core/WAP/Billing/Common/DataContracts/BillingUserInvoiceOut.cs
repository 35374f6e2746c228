/*
 * Holds one user invoice for output. The constructor maps the stored IBillingUserInvoiceData onto
 * it, rebuilds LineItems through InvoiceMapper and wraps the send data. Money values come in
 * pairs: a decimal and a display string that puts CurrencySymbol and a space before the rounded
 * value, or "-" when that rounded value is zero. Totals are worked out from LineItems on each
 * read, so they follow any change to the list. The lowercase id, name and displayName properties
 * give string views of Id and AccountUserId.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.SharedUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Payment.Contracts.DataContracts;


namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingUserInvoiceOut : IBillingUserInvoiceData
    {
        #region Public Properties
        /// <summary>
        /// String form of Id; name returns the same text.
        /// </summary>
        public string id
        {
            get { return Id.ToString(); }
        }

        public long Id { get; set; }

        public string AccountUserId { get; set; }

        public string name 
        { 
            get 
            { 
                return this.id; 
            } 
        }

        public string displayName 
        { 
            get 
            { 
                return this.AccountUserId; 
            } 
        }

        /// <summary>
        /// Constant type tag; it is the same for every instance.
        /// </summary>
        public string Type 
        {
            get
            {
                return "SelbeLixBillingUserInvoice";
            }
        }
        private DateTime _invoiceStartTime;
        /// <summary>
        /// Every assignment goes through ConsiderAsUtcTime, so the stored value is what that
        /// extension returns and not the raw input. The same holds for InvoiceEndTime.
        /// </summary>
        public DateTime InvoiceStartTime 
        {
            get
            {
                return this._invoiceStartTime;
            }
            set
            {
                this._invoiceStartTime = value.ConsiderAsUtcTime();
            }
        }

        private DateTime _invoiceEndTime;
        public DateTime InvoiceEndTime 
        {
            get
            {
                return this._invoiceEndTime;
            }
            set
            {
                this._invoiceEndTime = value.ConsiderAsUtcTime();
            }
        }

        public DateTime InvoiceCreatedTime { get; set; }


        public InvoiceProcessingStatusEnum ProcessingStatus { get; set; }

        public InvoicePaymentStatusEnum PaymentStatus { get; set; }

        public InvoiceNotificationStatusEnum NotificationStatus { get; set; }

        public bool IsNotifiedToUser { get; set; }

        public string ProcessingStatusString
        { get; set; }

        public string PaymentStatusString
        { get; set; }

        public string NotificationStatusString
        { get; set; }

        public string Messages
        {
            get;
            set;
        }

        /// <summary>
        /// The interface's UserInvoiceLineItems exposes this list, so it must hold
        /// BillingUserInvoiceLineItemOut values. The constructor replaces it after mapping.
        /// </summary>
        public List<BillingUserInvoiceLineItemOut> LineItems { get; set; }

        public List<CustomerInvoiceLineItem> CustomerLineItems { get; set; }

        public IDictionary<string, decimal> ReportedLineItemsDict { get; set; }

        public string ReportedLineItemsJson { get; set; }

        public string ISOCurrencySymbol { get; set; }

        public string CurrencySymbol
        {
            get;
            set;
        }

        /// <summary>
        /// Reads LineItems.Count directly, so LineItems must be set. The sum is floored at zero:
        /// items of 10 and -15 give -5, which becomes 0.
        /// </summary>
        public decimal FinalBillableAmount
        {
            get
            {
                if (LineItems.Count == 0)
                {
                    return decimal.Zero;
                }
                var billableAmount = LineItems.Sum(s => s.Amount);

                return billableAmount > 0 ? billableAmount : decimal.Zero;
            }
        }

        /// <summary>
        /// Because FinalBillableAmount is floored at zero, a negative sum shows as "-" and never as
        /// a negative figure.
        /// </summary>
        public string FinalBillableAmountString
        {
            get
            {
                var finalBillableAmount = FinalBillableAmount.RoundDecimal();
                return finalBillableAmount != 0 ? string.Format("{0} {1}", CurrencySymbol, finalBillableAmount) : "-";
            }
        }

        public bool CanTenantDownload { get; set; }

        public bool IsOfflinePayment { get; set; }

        public BillingInvoiceSendInfo SendData { get; set; }

        /// <summary>
        /// Exposes SendData through its interface type for IBillingUserInvoiceData consumers.
        /// </summary>
        public IBillingInvoiceSendData InvoiceSendData
        {
            get { return this.SendData; }
        }
         
        IEnumerable<IBillingUserInvoiceLineItemData> IBillingUserInvoiceData.UserInvoiceLineItems
        {
            get { return LineItems; }
        }

        public DateTime InvoiceDueDate { get; set; }

        public string PlanName { get; set; }

        public string SubscriptionName { get; set; }

        public string ProcessingToFtpServerStatusString { get; set; }

        public InvoiceProcessingStatusEnum ProcessingToFtpServerStatus { get; set; }

        public bool IsUserInvoicesGrouped { get; set; }

        public decimal PreviousBalance
        { get; set; }

        /// <summary>
        /// PreviousBalance has no floor, so a negative balance is shown with its sign. Only a
        /// rounded zero gives "-".
        /// </summary>
        public string PreviousBalanceString
        {
            get
            {
                var previousBalance = this.PreviousBalance.RoundDecimal();
                return previousBalance != 0 ? string.Format("{0} {1}", this.CurrencySymbol, previousBalance) : "-";
            }
        }

        public decimal LatePaymentFee
        { get; set; }

        public string LatePaymentFeeString
        {
            get
            {
                var latePaymentFee = this.LatePaymentFee.RoundDecimal();
                return latePaymentFee != 0 ? string.Format("{0} {1}", this.CurrencySymbol, latePaymentFee) : "-";
            }
        }

        private decimal totalAmountToPay;

        /// <summary>
        /// Rounded when set, so the stored value is already rounded. The string form below rounds
        /// it again before formatting.
        /// </summary>
        public decimal TotalAmountToPay
        {
            get
            {
                return totalAmountToPay;
            }
            set
            {
                totalAmountToPay = value.RoundDecimal();
            }
        }

        public string TotalAmountToPayString
        {
            get
            {
                var totalAmountToPay = this.TotalAmountToPay.RoundDecimal();
                return totalAmountToPay != 0 ? string.Format("{0} {1}", this.CurrencySymbol, totalAmountToPay) : "-";
            }
        }

        public IDictionary<string, string> SubscriptionProperties { get; set; }
        #endregion Public Properties

        /// <summary>
        /// Sum of the line items, floored at zero (as the stored user invoice computes it).
        /// </summary>
        public decimal GetCurrentUserInvoiceTotal()
        {
            // A null or empty list returns zero instead of throwing.
            if (LineItems == null || LineItems.Count == 0)
            {
                return decimal.Zero;
            }

            var total = LineItems.Sum(s => s.Amount);

            return total > 0 ? total : decimal.Zero;
        }

        /// <summary>
        /// Line amounts keyed by description, units and period (the key layout of the stored user
        /// invoice).
        /// </summary>
        public Dictionary<string, decimal> GetUserLineItemsDict()
        {
            var invoiceItemsDict = new Dictionary<string, decimal>();
            foreach (var item in LineItems)
            {
                // Key layout is the description, a newline, "Units:" with quantity and units, a
                // newline, then "Period:" with both dates. A line ("VM", 2, "Hours") starts
                // "VM\nUnits:2 Hours\nPeriod: ". The dates use .Date, so the current culture
                // prints them with a midnight time. StartTime and EndTime must both have values,
                // or .Value throws.
                string key = string.Format("{0}\nUnits:{1} {2}\n", item.Description, item.Quantity, item.Units) +
                             string.Format("Period: {0} - {1}", item.StartTime.Value.Date, item.EndTime.Value.Date);
                // Dictionary.Add throws ArgumentException if two line items produce the same key.
                invoiceItemsDict.Add(key, item.Amount);
            }

            return invoiceItemsDict;
        }

        public BillingUserInvoiceOut()
        {
            // Property names are matched without regard to case, under the invariant culture.
            SubscriptionProperties = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        }

        public BillingUserInvoiceOut(IBillingUserInvoiceData invoice, IBillingInvoiceSendData invoiceSendData, bool isAdmin = true)
            : this()
        {
            // invoice must not be null, because the next line reads invoice.UserInvoiceLineItems
            // directly.
            DataMapper.Map<IBillingUserInvoiceData, BillingUserInvoiceOut>(invoice, this);
            // LineItems is rebuilt from the source line items using the invoice start time. This
            // replaces anything the mapper put there.
            this.LineItems = InvoiceMapper.MapToBillingUserInvoiceLineItemOut(invoice.UserInvoiceLineItems, invoice.InvoiceStartTime);            
            this.SendData = new BillingInvoiceSendInfo(invoiceSendData);
        }
    }
}
