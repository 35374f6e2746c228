/*
 * Adds one fixed-fee billing line per add-on of the subscription, valued at the add-on's prorated
 * amount for the processed month. The repository supplies the add-ons created up to the end of
 * that month. SubscriptionAddOnUserCostSummaryGenerator then supplies each add-on's price record
 * and prorated value. Each resulting line is appended to the passed invoice data through
 * InvoiceGenerationHelper, with labels read from the invoice PDF settings.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.SummaryGenerators;
using System.Collections.Generic;
using System;

namespace SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration {
    /// <summary>
    /// Adds a line item to the invoice for each priced add-on of the subscription with a prorated value for the month
    /// </summary>
    internal class AddOnFixedFeeInvoiceGenerator {
        internal static void ApplyAddOnItems(ISubscriptionData subscription, IPricingProfileData planPricing, BillingInvoiceData invoiceData, DateTime monthToProcess, bool shouldIncludeSubscriptionIdInInvoiceLineItems, ISelbeLixBillingRepository db, List<IAppSettingData> invoicePdfSettings) {
            // The cutoff is the end of the last day of monthToProcess's month, so an add-on
            // created late in that month still counts toward it.
            var lastMonthToProcess = monthToProcess.GetDateTimeForLastDayInThisMonth().GetDateTimeAtEndOfDay();

            // Add-ons created after the cutoff belong to later months and are left out of this
            // query.
            var addOnsForSubscription = db.GetAddOnList((i) => (i.SubscriptionId == subscription.SubscriptionId && i.CreatedTime <= lastMonthToProcess));
            var fixedFeeAddOnPrefix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "FixedFeeAddOnDisplayName");
            var instanceIdPrefix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "InstanceIdDisplayName");
            var forSubscriptionDescription = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "ForSubscriptionDisplayName");

            foreach (var itemAddon in addOnsForSubscription) {                
                var addOnMRP = SubscriptionAddOnUserCostSummaryGenerator.GetAddOnMRP(subscription.SubscriptionId, itemAddon.AddOnId, db);
                // An add-on with no price record is skipped without any line item, because the
                // line item needs that record's Id.
                if (addOnMRP == null) {
                    continue;
                }
                decimal valueForAddOn = SubscriptionAddOnUserCostSummaryGenerator.GetProratedValueForAddOn(itemAddon, monthToProcess, db);
                
                // Only a positive prorated amount adds a line, so zero or negative results leave
                // the invoice unchanged.
                if (valueForAddOn > 0) {
                    var lineItemDescription = fixedFeeAddOnPrefix + " - " + itemAddon.AddOnName;
                    if (shouldIncludeSubscriptionIdInInvoiceLineItems) {
                        // With the flag set, the text reads prefix - name (instance label:
                        // instance id) for-label subscription id.
                        lineItemDescription += " (" + instanceIdPrefix + ": " + itemAddon.AddOnInstanceId + ") " + forSubscriptionDescription + " " + subscription.SubscriptionId;                        
                    }
                    // The quantity is 1, so the unit price and the line total are both the
                    // prorated amount, and the line is tied to the price record's Id.
                    InvoiceGenerationHelper.AddBillingInvoiceLineItem(lineItemDescription, 1, null, valueForAddOn, valueForAddOn, invoiceData, InvoiceLineItem_DetailTypes.Billing, InvoiceLineItem_Sources.SelbeLixBilling, addOnMRP.Id);
                }
            }
        }
    }
}
