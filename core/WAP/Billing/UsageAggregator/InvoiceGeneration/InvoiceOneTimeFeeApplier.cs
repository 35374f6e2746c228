/*
 * Adds the one-time fee from the subscription's pricing profile as a single billing line item. The
 * line is added only in the month where the fee's expiry date falls, and only when the
 * subscription has the fee enabled and the fee is positive. The display labels come from the
 * invoice PDF settings.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration {
    /// <summary>
    /// Adds the one-time fee of the subscription's pricing profile to the invoice in the month it applies to
    /// </summary>
    internal class InvoiceOneTimeFeeApplier {
        internal static void ApplyOneTimeFeeIfApplicable(DateTime monthToProcess, BillingInvoiceData invoiceData, ISubscriptionData subscription, bool shouldIncludeSubscriptionIdInInvoiceLineItems, ISelbeLixBillingRepository _repository, List<IAppSettingData> invoicePdfSettings) {
            var subscriptionId = subscription.SubscriptionId;
            // GetPricingProfile() is dereferenced here without a null check, before any of the
            // conditions below are tested.
            decimal oneTimeFee = subscription.GetPricingProfile().OneTimeFee;
            // All three conditions must hold. For example, with the flag set, a fee of 50 and an
            // expiry date in March, the fee is billed on the March invoice and on no other
            // month's.
            bool isOneTimeFeeAppliedThisMonth = subscription.ShouldApplyOneTimeFee &&
                                               oneTimeFee > 0 &&
                                                subscription.OneTimeFeeExpiryDate.IsOfSameMonth(monthToProcess);

            if (isOneTimeFeeAppliedThisMonth) {
                // The labels are read only after the fee is known to apply, so months without the
                // fee skip the settings lookups.
                var oneTimeFeeDescriptionPrefix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "OneTimeFeeDisplayName");
                var forSubscriptionDescription = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "ForSubscriptionDisplayName");
                var lineItemDescription = oneTimeFeeDescriptionPrefix;
                if (shouldIncludeSubscriptionIdInInvoiceLineItems) {
                    lineItemDescription += " " + forSubscriptionDescription + " " + subscriptionId;
                }
                // The quantity is 1 with the unit price and total both equal to the fee, and no
                // price record is linked.
                InvoiceGenerationHelper.AddBillingInvoiceLineItem(lineItemDescription, 1, null, oneTimeFee, oneTimeFee, invoiceData, InvoiceLineItem_DetailTypes.Billing, InvoiceLineItem_Sources.SelbeLixBilling, null);
            }
        }
    }
}
