/*
 * Adds one billing line item for the subscription's minimum monthly fee for the processed month.
 * The line is added only when the repository reports a positive total for that subscription and
 * month. Its label comes from the invoice PDF settings, and the subscription id can be appended to
 * it.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration {
    /// <summary>
    /// Adds the minimum monthly fee of the subscription for the month to the invoice
    /// </summary>
    internal class InvoiceMinimumMonthlyFeeApplier {
        internal static void ApplyMinimumMonthlyFeeIfApplicable(DateTime monthToProcess, BillingInvoiceData invoiceData, ISubscriptionData subscription, bool shouldIncludeSubscriptionIdInInvoiceLineItems, ISelbeLixBillingRepository db, List<IAppSettingData> invoicePdfSettings) {
            var subscriptionId = subscription.SubscriptionId;
            // The repository supplies the total for this subscription and month, and this method
            // does no proration or summing of its own.
            var totalMinimumFeesForMonth = db.GetMinimumMonthlyFeeForSubscription(subscriptionId, monthToProcess);
            
            var forSubscriptionDescription = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "ForSubscriptionDisplayName");
            var minimumMonthlyFeeDescriptionPrefix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "MinimumMonthlyFeeDisplayName");

            // A zero or negative total adds no line, even though both labels have already been
            // read.
            if (totalMinimumFeesForMonth > 0) {
                var lineItemDescription = minimumMonthlyFeeDescriptionPrefix;
                if (shouldIncludeSubscriptionIdInInvoiceLineItems) {
                    // For example, the label becomes "<minimum fee label> <for label>
                    // <subscription id>", with single spaces between the parts.
                    lineItemDescription += " " + forSubscriptionDescription + " " + subscriptionId;
                }
                // The quantity is 1 and the unit price and line total are both the full fee, with
                // no price record linked (null).
                InvoiceGenerationHelper.AddBillingInvoiceLineItem(lineItemDescription, 1, null, totalMinimumFeesForMonth, totalMinimumFeesForMonth, invoiceData, InvoiceLineItem_DetailTypes.Billing, InvoiceLineItem_Sources.SelbeLixBilling, null);
            }
        }
    }
}
