/*
 * Shared helpers for the invoice generators: they gather the subscription and its plan pricing,
 * create an empty pending invoice, append line items to it, and set its final status before
 * saving. GetNewBillingInvoiceData leaves InvoiceEndTime unset, and AddBillingInvoiceLineItem
 * stamps each line with the invoice's start and end times as they stand when the line is added, so
 * the end time has to be assigned before lines are added. ValidateAndSaveGeneratedInvoice sets the
 * status from the invoice total and saves its lines. Display names for invoice text come from
 * GetInvoicePdfSettingValue, which falls back to the setting key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlTypes;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration
{
    class InvoiceGenerationHelper
    {
        /// <summary>
        /// Looks up plan pricing by the subscription's own PricingProfileId. PlanPricing is null
        /// when no profile matches, and validation is reported as successful in every case.
        /// </summary>
        public static InitialDetailsBeforeTx FetchInitialDetails(DateTime monthToProcess, ISubscriptionData subscription, IPricingProfileData pricingProfile, ISelbeLixBillingRepository db)
        {
            IPricingProfileData planPricing = db.GetPricingProfiles(pp => pp.Id == subscription.PricingProfileId).FirstOrDefault();
            InitialDetailsBeforeTx initialDetails = new InitialDetailsBeforeTx();
            initialDetails.IsValidationSuccess = true;
            initialDetails.Subscription = subscription;
            initialDetails.PlanPricing = planPricing;
            return initialDetails;
        }

        /// <summary>
        /// Currency symbols are read from planPricing here, so it must not be null; the invoice
        /// starts Pending and Not Sent, with empty line item and reported-item collections.
        /// </summary>
        public static BillingInvoiceData GetNewBillingInvoiceData(DateTime monthToProcess, string subscriptionId, ISubscriptionData subscription, IPricingProfileData planPricing)
        {
            BillingInvoiceData invoiceData = new BillingInvoiceData
            {
                InvoiceStartTime = monthToProcess,
                SubscriptionId = subscriptionId,
                AccountUserId = subscription.AdminId,
                ProcessingStatus = InvoiceProcessingStatusEnum.Pending,
                ISOCurrencySymbol = planPricing.ISOCurrencySymbol,
                CurrencySymbol = planPricing.CurrencySymbol,
                InvoiceCreatedTime = DateTime.UtcNow,
                ReportedLineItemsDict = new Dictionary<string, decimal>(),
                NotificationStatus = InvoiceNotificationStatusEnum.NotSent,
                LineItems = new List<BillingInvoiceLineItemData>(),
                SubscriptionName = subscription.SubscriptionName,
            };
            return invoiceData;
        }

        public static void AddBillingInvoiceLineItem(string lineItemDesc, decimal quantity, string units, decimal unitPrice, decimal amount, BillingInvoiceData invoiceData, string serviceType, string provider, long? mrpId = null)
        {
            // For lines with a unit name, the description is cut to its first non-empty line by
            // splitting on carriage return and line feed characters; credit lines pass null units
            // and keep their full text.
            if (!string.IsNullOrEmpty(units))
            {
                // remove pricing info tooltip
                lineItemDesc = lineItemDesc.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)[0];
            }
            DateTime now = DateTime.UtcNow;
            // Each line's period is copied from the invoice at this moment, and the created and
            // association times share one UTC timestamp.
            BillingInvoiceLineItemData meteredInvoiceData = new BillingInvoiceLineItemData()
            {
                Description = lineItemDesc,
                Quantity = quantity,
                Units = units,
                UnitPrice = unitPrice,
                Amount = amount,
                ServiceType = serviceType,
                Provider = provider,
                MeteredResourcePricingDataId = mrpId,
                StartTime = invoiceData.InvoiceStartTime,
                EndTime = invoiceData.InvoiceEndTime,
                CreatedTime = now,
                InvoiceAssociationTime = now,
            };
            invoiceData.LineItems.Add(meteredInvoiceData);
        }

        public static void ValidateAndSaveGeneratedInvoice(BillingInvoiceData invoiceData, ISelbeLixBillingRepository db)
        {
            decimal currentTotal = invoiceData.GetCurrentInvoiceTotal();
            // Zero counts as success; for example, a total of 12.5 gives the message "Total
            // Billable amount: 12.5" followed by the currency symbol, while any negative total
            // needs special processing.
            if (currentTotal >= 0m)
            {
                invoiceData.ProcessingStatus = InvoiceProcessingStatusEnum.Success;
                invoiceData.Messages = string.Format("Total Billable amount: {0:0.##} {1}", currentTotal, invoiceData.CurrencySymbol);
            }
            else
            {
                invoiceData.ProcessingStatus = InvoiceProcessingStatusEnum.SpecialProcessingRequired;
                invoiceData.Messages = "Invoice resulted in negative amount. Admin has to rectify and mark as approved.";
            }
            // Line items are handed to the repository only when there are any, but changes are
            // saved either way.
            if (invoiceData.LineItems.Count > 0)
            {
                db.AddInvoiceLineItems(invoiceData);
            }
            db.SaveChanges();
        }

        public static string GetInvoicePdfSettingValue(List<IAppSettingData> invoicePdfSettings, string settingName)
        {
            if (invoicePdfSettings == null) return settingName;

            // Falls back to the key itself when the list is null, the key is missing or its value
            // is null, so a missing "UnitsDisplayName" puts that text on the invoice. The key
            // match is case-sensitive.
            return invoicePdfSettings.FirstOrDefault(i => i.Key.Equals(settingName))?.Value ?? settingName;
        }
       
    }
}
