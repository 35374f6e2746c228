/*
 * Holds one invoice's figures for display: the current month total as a decimal, with each shown
 * value, including that total, also kept as preformatted text.
 */
namespace SelbeLix.Billing
{
    class InvoiceSummary
    {
        public decimal CurrentMonthTotal { get; set; }
        public string InvoiceIdText { get; set; }
        public string UserText { get; set; }
        public string SubscriptionText { get; set; }
        public string InvoiceGeneratedDateText { get; set; }
        public string InvoicePeriodText { get; set; }
        public string PreviousBalanceText { get; set; }
        public string LatePaymentFeeText { get; set; }
        public string CurrentMonthTotalText { get; set; }
        public string TotalDueText { get; set; }
    }
}
