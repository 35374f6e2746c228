namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Payment state of an invoice; the numeric values are spaced by ten, so they must stay stable
    /// once stored.
    /// </summary>
    public enum InvoicePaymentStatusEnum
    {
        None , DueDateApproaching = 10 , PaymentOverdue = 20 , Paid = 30 , InProgress = 40 , Failed = 50,
        // The name the invoice notifier uses.
        Overdue = PaymentOverdue,
        // The name the payment helpers use for a paid invoice.
        Settled = Paid,
        ApproachingDueDate = DueDateApproaching,
    }
}
