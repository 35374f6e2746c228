/*
 * Mutable invoice record implementing ICustomerInvoice. TotalAmount is set on its own and is not
 * computed from LineItems, and LineItems stays null until it is assigned. The three times are
 * non-nullable, so unset ones read as DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.Contracts.DataContracts
{
    public class CustomerInvoice : ICustomerInvoice
    {
        public long Id { get; set; }

        public string SubscriptionId { get; set; }

        public string AccountUserId { get; set; }

        public string CurrencySymbol { get; set; }

        public string IsoCurrencySymbol { get; set; }

        public string Messages { get; set; }

        public DateTime InvoiceCreatedTime { get; set; }

        public DateTime InvoiceStartTime { get; set; }

        public DateTime InvoiceEndTime { get; set; }

        public List<ICustomerInvoiceLineItem> LineItems { get; set; }

        public decimal TotalAmount { get; set; }

        public CustomerInvoice()
        {
        }
    }
}
