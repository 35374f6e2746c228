/*
 * Invoice view model that exposes an invoice through IBillingInvoiceData. The main constructor
 * copies another invoice into it with DataMapper. It keeps the subscription id in Subscription_Id
 * and hides SubscriptionId for admins. It rebuilds the line items through InvoiceMapper and wraps
 * the send data. Amount properties are derived from the line items or stored values and rendered
 * as the currency symbol plus a two-place amount, or "-" when the rounded amount is zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.Payment.Contracts.DataContracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingInvoiceOut : IBillingInvoiceData
    {
        #region Properties

        /// <summary>
        /// The lowercase id, name and displayName are computed: id is Id as text and name repeats
        /// id.
        /// </summary>
        public string id
        {
            get { return Id.ToString(); }
        }
        public long Id { get; set; }

        public string SubscriptionId { get; set; }

        public string Subscription_Id { get; set; }

        public string AccountUserId { get; set; }

        public string name
        {
            get { return id; }
        }
        public string displayName
        {
            // Uses Subscription_Id rather than SubscriptionId, because the constructor clears
            // SubscriptionId for admins while Subscription_Id keeps the value. Values "u" and "s"
            // give "u - s".
            get { return AccountUserId + " - " + Subscription_Id; }
        }

        public string Type
        {
            get { return "SelbeLixBillingInvoice"; }
        }

        private DateTime _invoiceStartTime;

        public DateTime InvoiceStartTime
        {
            get { return _invoiceStartTime; }
            // Every assigned value passes through ConsiderAsUtcTime before it is stored. The
            // getter returns the stored result as is.
            set { _invoiceStartTime = value.ConsiderAsUtcTime(); }
        }

        private DateTime _invoiceEndTime;

        public DateTime InvoiceEndTime
        {
            get { return _invoiceEndTime; }
            set { _invoiceEndTime = value.ConsiderAsUtcTime(); }
        }

        public DateTime InvoiceCreatedTime { get; set; }

        public InvoiceProcessingStatusEnum ProcessingStatus { get; set; }

        public InvoicePaymentStatusEnum PaymentStatus { get; set; }

        public InvoiceNotificationStatusEnum NotificationStatus { get; set; }

        public string ProcessingStatusString { get; set; }

        public string PaymentStatusString { get; set; }

        public string NotificationStatusString { get; set; }

        public string Messages { get; set; }

        public List<BillingInvoiceLineItemOut> LineItems { get; set; }

        public List<CustomerInvoiceLineItem> CustomerLineItems { get; set; }

        public IDictionary<string, decimal> ReportedLineItemsDict { get; set; }

        public string ReportedLineItemsJson { get; set; }

        public string ISOCurrencySymbol { get; set; }

        public string CurrencySymbol { get; set; }

        /// <summary>
        /// Needs LineItems to be set, which the parameterless constructor does not do. A negative
        /// sum is clamped to zero: items 10 and -15 sum to -5 and return 0.
        /// </summary>
        public decimal FinalBillableAmount
        {
            get
            {
                if (LineItems.Count == 0)
                {
                    return decimal.Zero;
                }

                var total = LineItems.Sum(s => s.Amount);

                return total > 0 ? total : decimal.Zero;
            }
        }

        public string FinalBillableAmountString
        {
            get
            {
                // Rounds with RoundDecimal to two places, then shows "-" for zero. Otherwise it
                // shows CurrencySymbol, a space and the rounded amount.
                var adjustAmountRounded = FinalBillableAmount.RoundDecimal(2);
                return adjustAmountRounded == decimal.Zero
                    ? "-"
                    : string.Format("{0} {1}", CurrencySymbol, adjustAmountRounded);
            }
        }

        public bool CanTenantDownload { get; set; }

        public bool IsOfflinePayment { get; set; }

        public BillingInvoiceSendInfo SendData { get; set; }

        /// <summary>
        /// Exposes SendData under the interface type, and the explicit member below exposes
        /// LineItems as the interface's InvoiceLineItems. Both return the same objects, not copies.
        /// </summary>
        public IBillingInvoiceSendData InvoiceSendData
        {
            get { return SendData; }
        }

        IEnumerable<IBillingInvoiceLineItemData> IBillingInvoiceData.InvoiceLineItems
        {
            get { return LineItems; }
        }

        public string BillingPeriodString { get; set; }

        public DateTime InvoiceDueDate { get; set; }

        public string InvoiceDueDateString { get; set; }

        public string PlanName { get; set; }

        public string SubscriptionName { get; set; }

        public string ProcessingToFtpServerStatusString { get; set; }

        public InvoiceProcessingStatusEnum ProcessingToFtpServerStatus { get; set; }

        public bool IsUserInvoicesGrouped { get; set; }

        public decimal PreviousBalance { get; set; }

        public string PreviousBalanceString
        {
            get
            {
                var previousBalanceRounded = PreviousBalance.RoundDecimal(2);
                return previousBalanceRounded == decimal.Zero
                    ? "-"
                    : string.Format("{0} {1}", CurrencySymbol, previousBalanceRounded);
            }
        }

        public bool IsNotifiedToUser { get; set; }

        public decimal LatePaymentFee { get; set; }

        public string LatePaymentFeeString
        {
            get
            {
                var latePaymentFeeRounded = LatePaymentFee.RoundDecimal(2);
                return latePaymentFeeRounded == decimal.Zero
                    ? "-"
                    : string.Format("{0} {1}", CurrencySymbol, latePaymentFeeRounded);
            }
        }

        /// <summary>
        /// The setter rounds when the value is stored, so TotalAmountToPay already holds two places
        /// when read. The second rounding in TotalAmountToPayString changes nothing.
        /// </summary>
        private decimal totalAmountToPay;
        public decimal TotalAmountToPay
        {
            get
            {
                return totalAmountToPay;
            }
            set
            {
                totalAmountToPay = value.RoundDecimal(2);
            }
        }

        public string TotalAmountToPayString
        {
            get
            {
                var totalAmountToPayRounded = TotalAmountToPay.RoundDecimal(2);
                return totalAmountToPayRounded == decimal.Zero
                    ? "-"
                    : string.Format("{0} {1}", CurrencySymbol, totalAmountToPayRounded);
            }
        }

        public IDictionary<string, string> SubscriptionProperties { get; set; }

        #endregion

        #region Constructor

        public BillingInvoiceOut()
        {
            // Keys compare without regard to case under the invariant culture, so "Region" and
            // "region" address the same entry.
            SubscriptionProperties = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        }

        public BillingInvoiceOut(IBillingInvoiceData invoice, IBillingInvoiceSendData invoiceSendData, bool isAdmin = true)
            : this()
        {
            // DataMapper copies the source invoice into this object first. The lines after it then
            // override SubscriptionId, Subscription_Id, LineItems and SendData.
            DataMapper.Map(invoice, this);

            // The copy must happen before the admin clear below. If the order were swapped,
            // Subscription_Id, and so displayName, would lose the subscription id.
            Subscription_Id = SubscriptionId;
            if (isAdmin)
                SubscriptionId = null;

            // Line items are rebuilt from the source's interface items using the invoice start
            // time. This replaces whatever the mapper set.
            LineItems = InvoiceMapper.MapToBillingInvoiceLineItemOut(invoice.InvoiceLineItems,
                                                                     invoice.InvoiceStartTime);

            SendData = new BillingInvoiceSendInfo(invoiceSendData);
        }

       
        #endregion

        #region Public Methods
        /// <summary>
        /// Computes the same clamped sum as FinalBillableAmount and has the same need for LineItems
        /// to be non-null.
        /// </summary>
        public decimal GetCurrentInvoiceTotal()
        {
            if (LineItems.Count == 0)
            {
                return decimal.Zero;
            }

            var total = LineItems.Sum(s => s.Amount);

            return total > 0 ? total : decimal.Zero;
        }
        
        #endregion
    }
}
