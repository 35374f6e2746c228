/*
 * Adds a tax line computed on the invoice total as it stands when this method runs, so only line
 * items added beforehand are taxed. Nothing happens when that subtotal is zero or negative.
 * Otherwise a missing pricing profile raises an exception. When global taxing is on, the line
 * shows either the standard rate or, if that rate does not apply and the repository setting asks
 * for it, a no-tax notice.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration {
    /// <summary>
    /// Adds a tax line item for the current invoice total when taxing is enabled
    /// </summary>
    internal class InvoiceTaxApplier {
        internal static void ApplyTaxIfApplicable(ISubscriptionData subscription, IPricingProfileData planPricing, BillingInvoiceData invoiceData, bool shouldIncludeSubscriptionIdInInvoiceLineItems, ISelbeLixBillingRepository db, List<IAppSettingData> invoicePdfSettings = null) {
            var subscriptionId = subscription.SubscriptionId;
            // The subtotal is a snapshot of the lines already on the invoice, so the other
            // appliers must run first for their amounts to be taxed.
            decimal currentInvoiceSubTotalWithoutTax = invoiceData.GetCurrentInvoiceTotal();
            bool isGlobalTaxingEnabled = db.GetGlobalTaxSetting();
            bool showNoTaxLineItem = db.GetInvoiceLineItemSettingForTaxNotApplicable();
            // This is false whenever the pricing profile is null, so it can be computed before the
            // null check below.
            bool isStandardTaxRateApplicable = planPricing != null && planPricing.IsStandardTaxRateApplicable;

            // The early return comes before the null check, so a missing pricing profile goes
            // unreported when the subtotal is zero or negative.
            if (currentInvoiceSubTotalWithoutTax <= 0) {
                return;
            }

            var standardTaxDescriptionPrefix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "StandardTaxDisplayName");
            var forSubscriptionDescription = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "ForSubscriptionDisplayName");

            if (planPricing == null) {
                throw new ApplicationException("Pricing Profile is null for subscription " + subscriptionId);
            }
            if (isGlobalTaxingEnabled) {
                string taxLineItemDescription = null;
                // The tax is computed whenever global taxing is on, even if no line ends up being
                // written.
                var invoiceTaxInfo = TaxRateInfo.ComputeTax(db, currentInvoiceSubTotalWithoutTax, isStandardTaxRateApplicable);                
                if (isStandardTaxRateApplicable) {
                    taxLineItemDescription = string.Format("{0} ({1}%)", standardTaxDescriptionPrefix, invoiceTaxInfo.TaxRate);
                    if (shouldIncludeSubscriptionIdInInvoiceLineItems) {
                        taxLineItemDescription += " " + forSubscriptionDescription + " " + subscriptionId;
                    }
                }
                // The non-short-circuiting & on two bools gives the same result as &&. The notice
                // replaces the description only when the standard rate is off.
                if ((!isStandardTaxRateApplicable) & showNoTaxLineItem) {
                    // This text is a fixed string, not a value from the invoice PDF settings,
                    // unlike the standard-tax label.
                    taxLineItemDescription = "Prices do not include tax";
                    if (shouldIncludeSubscriptionIdInInvoiceLineItems) {
                        taxLineItemDescription += " " + forSubscriptionDescription + " " + subscriptionId;
                    }
                }
                // The description stays null when the standard rate is off and the no-tax setting
                // is false, so no tax line is added.
                if (taxLineItemDescription != null) {
                    // For a no-tax notice the value is still the TaxAmount that ComputeTax
                    // returned with the standard rate marked as not applicable.
                    decimal lineItemValue = invoiceTaxInfo.TaxAmount;
                    // The detail type and source are both "Tax" rather than the Billing constants
                    // used for fee lines, and no price record is linked.
                    InvoiceGenerationHelper.AddBillingInvoiceLineItem(taxLineItemDescription, 1, null, lineItemValue, lineItemValue, invoiceData, "Tax", "Tax", null);
                }
            }
        }
    }
}
