/*
 * Presents one invoice to the portal: identity, dates, statuses and line items, plus derived
 * display strings. Start and end times pass through ConsiderAsUtcTime on every write, status
 * strings come from enum names, and the billable total is summed from the line items on each read
 * rather than stored.
 */
using System;
using System.Collections.Generic;
using Microsoft.Portal.TypeMetadata;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using System.Linq;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(InvoiceModel), "BillingExtension.DataModels")]
    public sealed class InvoiceModel
    {
        /// <summary>
        /// Backing fields holding what ConsiderAsUtcTime returned for the last assignment, or
        /// default(DateTime) if none was made.
        /// </summary>
        private DateTime _invoiceStartTime;
        private DateTime _invoiceEndTime;

        public long Id { get; set; }

        public string SubscriptionId { get; set; }

        /// <summary>
        /// Kept separate from SubscriptionId; nothing in this class copies one to the other.
        /// </summary>
        public string Subscription_Id { get; set; }

        public string UserId { get; set; }

        public DateTime InvoiceDueDate { get; set; }

        public string InvoiceDueDateString { get; set; }

        public string PlanName { get; set; }

        public string SubscriptionName { get; set; }

        public string BillingPeriodString { get; set; }

        public DateTime InvoiceStartTime 
        {
            get
            {
                return _invoiceStartTime;
            }
            set
            {
                _invoiceStartTime = value.ConsiderAsUtcTime();
            }
        }
        
        public DateTime InvoiceEndTime 
        {
            get
            {
                return _invoiceEndTime;
            }
            set
            {
                _invoiceEndTime = value.ConsiderAsUtcTime();
            }
        }
        
        public DateTime InvoiceCreatedTime { get; set; }

        public InvoiceProcessingStatusEnum ProcessingStatus { get; set; }

        public InvoicePaymentStatusEnum PaymentStatus { get; set; }

        public InvoiceNotificationStatusEnum NotificationStatus { get; set; }

        public string ProcessingStatusString
        {
            get
            {
                return ProcessingStatus.ToString();
            }
        }

        public string PaymentStatusString
        {
            get
            {
                // The enum's default (zero) value is shown as "Unpaid" whatever its declared name;
                // every other value uses its enum name.
                if (PaymentStatus == default(InvoicePaymentStatusEnum))
                {
                    return "Unpaid";
                }

                return PaymentStatus.ToString();
            }
        }

        public string NotificationStatusString
        {
            get
            {
                return NotificationStatus.ToString();
            }
        }

        public string Messages { get; set; }

        public List<InvoiceLineItemModel> LineItems { get; set; }

        public string ISOCurrencySymbol { get; set; }

        public string CurrencySymbol { get; set; }

        /// <summary>
        /// Sums Amount over LineItems on each read; a null list and an empty list both give 0.
        /// </summary>
        public decimal FinalBillableAmount
        {
            get
            {
                if (LineItems == null)
                {
                    return 0;
                }

                return LineItems.Sum(s => s.Amount);
            }
        }

        public string FinalBillableAmountString
        {
            get
            {
                // A null list gives an empty string, while an empty list gives the symbol and
                // "0.00"; symbol "$" with amounts 10.5 and 4.256 gives "$ 14.76", with the
                // separator from the current culture.
                if (LineItems == null)
                {
                    return string.Empty;
                }

                return $"{CurrencySymbol} {this.FinalBillableAmount:0.00}";
            }
        }

        public bool CanTenantDownload { get; set; }

        public bool IsOfflinePayment { get; set; }

        public IDictionary<string, string> SubscriptionProperties { get; set; }

        public string HeaderContent { get; set; }

        public string FooterContent { get; set; }

        public string NotesDisplayName { get; set; }
        public string Notes { get; set; }
        

        public InvoiceModel()
        {
            // Keys are compared ignoring case with invariant culture, so "Region" and "region"
            // address the same entry.
            SubscriptionProperties = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        }
    }
}
