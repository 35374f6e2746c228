/*
 * Holds everything needed to render an invoice PDF. That includes admin and tenant company contact
 * details, the invoice period and currency, and two summary lists. Both lists start empty so that
 * callers can add to them straight away. GetFinalBillableAmount totals the cost summary list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class CustomInvoicePdfDataOut
    {
        public CustomInvoicePdfDataOut()
        {
            InvoiceCostSummaryList = new List<InvoiceCostSummary>();
            InvoiceSubscriptionSummaryList = new List<InvoiceSubscriptionSummary>();
        }

        public string AdminCompanyName { get; set; }
        public string AdminAddressLine1 { get; set; }
        public string AdminAddressLine2 { get; set; }
        public string AdminCity { get; set; }
        public string AdminCountry { get; set; }
        public string AdminPostalCode { get; set; }
        public string AdminPhoneNumber { get; set; }
        public string AdminFaxNumber { get; set; }
        public string AdminEmailId { get; set; }
        public long InvoiceId { get; set; }
        public string AccountUserId { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public DateTime CreatedTime { get; set; }
        public string BillingPeriod { get; set; }
        public string PaymentMethod { get; set; }
        public string CurrencySymbol { get; set; }
        public string ISOCurrencySymbol { get; set; }
        public string TenantCompanyName { get; set; }
        public string TenantAddressLine1 { get; set; }
        public string TenantAddressLine2 { get; set; }
        public string TenantCity { get; set; }
        public string TenantCountry { get; set; }
        public string TenantPostalCode { get; set; }
        public string TenantPhoneNumber { get; set; }
        public string TenantFaxNumber { get; set; }
        public string TenantEmailId { get; set; }

        public List<InvoiceCostSummary> InvoiceCostSummaryList { get; set; }
        public List<InvoiceSubscriptionSummary> InvoiceSubscriptionSummaryList { get; set; }

        /// <summary>
        /// Sums Amount over InvoiceCostSummaryList with no lower bound. For example, 10 and -4 give
        /// 6, and a lone -3 gives -3. An empty list gives 0. If the list has been set to null,
        /// LINQ's Sum throws ArgumentNullException.
        /// </summary>
        public decimal GetFinalBillableAmount()
        {
            return InvoiceCostSummaryList.Sum(i => i.Amount);
        }

    }
}
