/*
 * Defines the contract for invoice work: cost estimates, metering checks, and updates and state
 * changes such as approve, in progress, failed and paid. It also covers lookups by id, month,
 * tenant or filter, plus CSV column names and subscription properties. Most operations come in two
 * parallel forms, one on billing invoices and one on user invoices, each with its own in and out
 * types.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.Billing.WAP.Services.Contracts
{
    public interface IInvoiceService
    {
        List<string> GetProviderNames();
        Dictionary<long, List<CostEstimateOut>> GetCostEstimate(List<UsageRecordIn> input);
        /// <summary>
        /// providerName and serviceType default to null, so callers can check by subscription and
        /// meter names alone.
        /// </summary>
        bool IsMrpEnabled(string subscriptionId, List<string> meterNameList, string providerName = null, string serviceType = null);
        void UpdateInvoice(BillingInvoiceUpdateIn invoice);
        void UpdateInvoiceLineItems(BillingInvoiceUpdateIn invoice);
        void UpdateUserInvoice(BillingUserInvoiceUpdateIn invoice);
        void ApproveInvoices(long[] invoiceIds);
        void ApproveUserInvoices(long[] invoiceIds);
        void ApproveInvoice(long invoiceId);
        void ApproveUserInvoice(long invoiceId);
        void MarkInvoiceAsInProgress(long invoiceId);
        void MarkInvoiceAsFailed(long invoiceId);
        void MarkInvoiceAsPaid(long invoiceId);
        void MarkUserInvoiceAsPaid(long invoiceId);
        BillingInvoiceOut GetInvoiceById(long invoiceId);
        IList<BillingInvoiceOut> GetInvoices(bool isSendAllInvoices);
        /// <summary>
        /// showOnlyForSubscriptions defaults to false, so callers that omit it get the
        /// implementation's broader result.
        /// </summary>
        IList<BillingInvoiceOut> GetInvoicesForTenant(string emailId, List<string> coAdminSubIds, bool showOnlyForSubscriptions = false);
        IList<BillingUserInvoiceOut> GetUserInvoicesForTenant(string userId);
        IList<BillingInvoiceOut> GetBillingInvoicesForMonth(DateTime month);
        IList<BillingUserInvoiceOut> GetBillingUserInvoicesForMonth(DateTime month);
        IList<BillingInvoiceOut> ListInvoices(InvoiceFilterInput filter);
        IList<BillingUserInvoiceOut> ListUserInvoices(InvoiceFilterInput filter);
        List<SubscriptionInfo> GetSubscriptionsDataForCurrentMonth();
        string GetInvoiceCsvColumnsName();
        void AddSubscriptionProperties(SubscriptionPropertiesIn input);
    }
}
