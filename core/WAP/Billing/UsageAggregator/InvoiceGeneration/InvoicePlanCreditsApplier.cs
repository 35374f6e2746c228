/*
 * Adds promotional and exclusive credit lines to an invoice whose charges are already in place.
 * Both amounts are computed by calculators from the invoice's current total, and the exclusive
 * calculator also receives the promotional amount. Each positive amount becomes one negative line
 * item, and nothing is added when the total is not positive or the promotions feature is off.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using System.Collections.Generic;
using System;

namespace SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration
{
    class InvoicePlanCreditsApplier
    {
        internal static void ApplyPlanCreditsIfApplicable(ISubscriptionData subscription, 
            IPricingProfileData planPricing, 
            SelbeLix.WAP.Billing.Persistence.Sql.BillingInvoiceData invoiceData, 
            DateTime subCreatedTime, 
            bool shouldIncludeSubscriptionIdInInvoiceLineItems, 
            ISelbeLixBillingRepository db,
            List<IAppSettingData> invoicePdfSettings = null
            ) 
        {
            string subId = subscription.SubscriptionId;
            

            // A missing pricing profile throws instead of returning, which stops the invoice build
            // at this step.
            if (planPricing == null)
            {
                throw new ApplicationException("Pricing Profile is null for subscription " + subId);
            }

            decimal total = invoiceData.GetCurrentInvoiceTotal();
            // There is nothing to credit when the invoice is already at or below zero.
            if (total <= 0)
            {
                return;
            }

            IAppSettingData promoFeatEnabled = db.GetAppSetting("Features", "IsPromotionsFeatureEnabled");
            // Unlike the subscription-id setting, a missing feature row here means disabled.
            bool isPromoFeatureEnabled = (promoFeatEnabled != null)? promoFeatEnabled.Value.TryParseBool(false) : false;
            if (!isPromoFeatureEnabled)
            {
                return;
            }

           //can't apply ost credits directly here. Incase there is an overage beyond the plan in the same month, the credits should be applied in addition to the +ve line item amount, not -ve by itself
            decimal promoCredits = PromotionalCreditsCalculator.GetEffectiveCostCreditsForMonth(invoiceData.InvoiceStartTime, subscription, total, planPricing, db, true);
            // Computed after the promotional credits and given that amount, so these two calls
            // must keep their order.
            decimal exclCredits = ExclusiveCreditsCalculator.GetEffectiveExclusiveCreditsForSubscription(invoiceData.InvoiceStartTime, subscription, total, promoCredits, db, true);


            // get pdf rendering custom names
            string forSubscriptionSuffix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "ForSubscriptionDisplayName");
            string promoCreditsPrefix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "PromotionCreditsDisplayName");           
            string exclusiveCreditsPrefix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "ExclusiveCreditsDisplayName");
            // Each credit becomes one quantity-1 line at the negated amount, with no unit name so
            // its description is not truncated; for example, promoCredits of 20 adds a -20 line.
            if (promoCredits > 0)
            {
                string lineItemName = promoCreditsPrefix;
                if (shouldIncludeSubscriptionIdInInvoiceLineItems)
                {
                    lineItemName = lineItemName + " " + forSubscriptionSuffix + " " + subId;
                }
                var creditOnTotal = -promoCredits;
                InvoiceGenerationHelper.AddBillingInvoiceLineItem(lineItemName, 1m, null, creditOnTotal, creditOnTotal, 
                                invoiceData, "Billing", "selbelix-billing");
            }
            // Added after the promotional line, with the same shape and the same fixed billing
            // service type and provider.
            if (exclCredits > 0)
            {
                string lineItemName = exclusiveCreditsPrefix;
                if (shouldIncludeSubscriptionIdInInvoiceLineItems)
                {
                    lineItemName = lineItemName + " " + forSubscriptionSuffix + " " + subId;
                }
                var creditOnTotal = -exclCredits;
                InvoiceGenerationHelper.AddBillingInvoiceLineItem(lineItemName, 1m, null, creditOnTotal, creditOnTotal, 
                            invoiceData, "Billing", "selbelix-billing");
            }
            
        }
    }
}
