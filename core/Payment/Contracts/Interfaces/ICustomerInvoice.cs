/*
 * Contract for an invoice: identity, subscription and user ids, currency symbols, messages, three
 * non-nullable times, line items and a total that is its own property.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface ICustomerInvoice
    {
        long Id { get; set; }

        string SubscriptionId { get; set; }

        string AccountUserId { get; set; }

        string CurrencySymbol { get; set; }

        string IsoCurrencySymbol { get; set; }

        string Messages { get; set; }

        DateTime InvoiceCreatedTime { get; set; }

        DateTime InvoiceStartTime { get; set; }

        DateTime InvoiceEndTime { get; set; }

        List<ICustomerInvoiceLineItem> LineItems { get; set; }

        decimal TotalAmount { get; set; }
    }
}
