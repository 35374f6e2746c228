/*
 * Turns each unprocessed service-catalog log entry for a subscription and month into one Billing
 * line item on the invoice, built from the entry's offer name, optional description and billable
 * amount. The entries are only read here; nothing in this method changes their processed state.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration
{
    /// <summary>
    /// Adds one line item per unprocessed service-catalog transaction of the subscription in the
    /// month. The generator marks them processed afterwards.
    /// </summary>
    internal class InvoiceServiceCatalogTransactionsApplier
    {
        internal static void ApplyServiceCatalogTransactionsIfApplicable(DateTime monthToProcess, BillingInvoiceData invoiceData, ISubscriptionData subscription, bool shouldIncludeSubscriptionIdInInvoiceLineItems, ISelbeLixBillingRepository db, List<IAppSettingData> invoicePdfSettings)
        {
            var transactions = new ServiceCatalogTransactionLogRepository(db).GetUnprocessedServiceCatalogLogForSubscription(subscription.SubscriptionId, monthToProcess);
            // The label is read once before the loop and reused for every line item.
            var forSubscriptionDescription = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "ForSubscriptionDisplayName");
            foreach (var transaction in transactions)
            {
                // Offer "Gold" with description "Setup" gives "Gold - Setup"; an empty or null
                // description gives just "Gold".
                var description = string.IsNullOrEmpty(transaction.Description) ? transaction.OfferName : transaction.OfferName + " - " + transaction.Description;
                if (shouldIncludeSubscriptionIdInInvoiceLineItems)
                {
                    // This appends a space, the label, a space and the subscription id, for
                    // example "Gold - Setup <label> <id>".
                    description += " " + forSubscriptionDescription + " " + subscription.SubscriptionId;
                }
                // Quantity is 1, and unit and total amounts are both the billable amount, so each
                // line totals exactly that amount; no transactions means no line items.
                InvoiceGenerationHelper.AddBillingInvoiceLineItem(description, 1, null, transaction.BillableAmount, transaction.BillableAmount, invoiceData, InvoiceLineItem_DetailTypes.Billing, InvoiceLineItem_Sources.SelbeLixBilling, null);
            }
        }
    }
}
