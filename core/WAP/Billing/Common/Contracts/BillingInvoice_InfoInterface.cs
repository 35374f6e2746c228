/*
 * Declares the invoice contracts: an invoice per subscription, an invoice per account user, and a
 * send record that holds an external provider, client and result id. Both invoices carry
 * processing, FTP server, payment and notification statuses as enums and as strings, along with a
 * billing period, currency, subscription properties, a previous balance and a late payment fee.
 * The subscription invoice also adds a name, a grouping flag and reported line items. Each invoice
 * exposes its own line items and a method for its total.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// ProcessingStatus and ProcessingToFtpServerStatus both use InvoiceProcessingStatusEnum, so
    /// they take values from the same set.
    /// </summary>
    public interface IBillingInvoiceData
    {
        string ProcessingToFtpServerStatusString { get; set; }
        long Id { get; set; }
        string SubscriptionId { get; set; }
        string AccountUserId { get; set; }
        string SubscriptionName { get; set; }
        string CurrencySymbol { get; set; }
        string ISOCurrencySymbol { get; set; }
        string Messages { get; set; }
        bool IsUserInvoicesGrouped { get; set; }
        /// <summary>
        /// ReportedLineItemsDict maps string keys to decimal amounts, and ReportedLineItemsJson is
        /// its string form.
        /// </summary>
        IDictionary<string, decimal> ReportedLineItemsDict { get; set; }
        string ReportedLineItemsJson { get; set; }
        InvoiceProcessingStatusEnum ProcessingStatus { get; set; }
        InvoiceProcessingStatusEnum ProcessingToFtpServerStatus { get; set; }
        InvoicePaymentStatusEnum PaymentStatus { get; set; }
        InvoiceNotificationStatusEnum NotificationStatus { get; set; }
        bool IsNotifiedToUser { get; set; }
        string ProcessingStatusString { get; set; }
        string PaymentStatusString { get; set; }
        string NotificationStatusString { get; set; }
        DateTime InvoiceCreatedTime { get; set; }
        DateTime InvoiceStartTime { get; set; }
        DateTime InvoiceEndTime { get; set; }
        /// <summary>
        /// Get-only, so the send record can be read through the invoice but not assigned through
        /// it.
        /// </summary>
        IBillingInvoiceSendData InvoiceSendData { get; }

        IDictionary<string, string> SubscriptionProperties { get; set; }

        decimal GetCurrentInvoiceTotal();
        IEnumerable<IBillingInvoiceLineItemData> InvoiceLineItems { get; }
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "decimal",
            Justification = "type do appear")]
        decimal PreviousBalance { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "decimal",
            Justification = "type do appear")]
        decimal LatePaymentFee { get; set; }
    }

    /// <summary>
    /// Mirrors IBillingInvoiceData for one account user, without SubscriptionId, SubscriptionName,
    /// the grouping flag or the reported line items. Its line item amounts come from
    /// GetUserLineItemsDict, which returns a concrete Dictionary, in place of a dictionary
    /// property.
    /// </summary>
    public interface IBillingUserInvoiceData
    {
        string ProcessingToFtpServerStatusString { get; set; }
        long Id { get; set; }
        string AccountUserId { get; set; }
        string CurrencySymbol { get; set; }
        string ISOCurrencySymbol { get; set; }
        string Messages { get; set; }
        InvoiceProcessingStatusEnum ProcessingStatus { get; set; }
        InvoiceProcessingStatusEnum ProcessingToFtpServerStatus { get; set; }
        InvoicePaymentStatusEnum PaymentStatus { get; set; }
        InvoiceNotificationStatusEnum NotificationStatus { get; set; }
        bool IsNotifiedToUser { get; set; }
        string ProcessingStatusString { get; set; }
        string PaymentStatusString { get; set; }
        string NotificationStatusString { get; set; }
        DateTime InvoiceCreatedTime { get; set; }
        DateTime InvoiceStartTime { get; set; }
        DateTime InvoiceEndTime { get; set; }
        IBillingInvoiceSendData InvoiceSendData { get; }
        IDictionary<string, string> SubscriptionProperties { get; set; }

        decimal GetCurrentUserInvoiceTotal();
        Dictionary<string,decimal> GetUserLineItemsDict();
        IEnumerable<IBillingUserInvoiceLineItemData> UserInvoiceLineItems { get; }
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "decimal",
            Justification = "type do appear")]
        decimal PreviousBalance { get; set; }
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "decimal",
            Justification = "type do appear")]
        decimal LatePaymentFee { get; set; }
    }

    #region InvoiceSendinfo
    /// <summary>
    /// Its times are non-nullable DateTime values. The outcome is kept as message and exception
    /// text plus the external result id.
    /// </summary>
    public interface IBillingInvoiceSendData
    {
        Int64 InvoiceId { get; set; }
        InvoiceSendStatusEnum SendStatus { get; set; }
        DateTime InvoiceSendCreatedTime { get; set; }
        DateTime SendAttemptedTime { get; set; }
        DateTime SendCompletedTime { get; set; }
        String ExternalClientId { get; set; }
        String ExternalInvoiceProvider { get; set; }
        String ExternalInvoiceResultId { get; set; }
        String SendResultMessages { get; set; }
        String Exception { get; set; }
    }
    #endregion InvoiceSendinfo
}
