using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// Flags enum, so several notifications can be recorded at once by OR-ing values; each new
    /// member must be a fresh power of two.
    /// </summary>
    [Flags]
    public enum InvoiceNotificationStatusEnum
    {
        None,
        SentDueDateApproachingMail = 1,
        SentOverDueMail = 2,
        SentWhenSubscriptionWasSuspended = 4,
        SentWhenSubscriptionWasReactivated = 8,

        // Names the billing persistence and jobs use.
        InvoiceNotNotified = 0,
        // The names the invoice generator and invoice notifier use.
        NotSent = None,
        DueDateApproaching = SentDueDateApproachingMail,
        Overdue = SentOverDueMail
    }
}
