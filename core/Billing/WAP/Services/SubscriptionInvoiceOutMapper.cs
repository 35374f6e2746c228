/*
 * Turns billing invoice records into BillingInvoiceOut objects. MapToListOfInvoiceOut reads shared
 * settings once: the tenant profile map, whether tenants may download invoice PDFs, and the
 * due-date day. MapToInvoiceOut then fills in each invoice's billing account, offline-payment
 * flag, due date, amount to pay and subscription details. It uses the same repository, which the
 * caller owns and must keep open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.Billing.WAP.Services
{
    class SubscriptionInvoiceOutMapper
    {
        public static List<BillingInvoiceOut> MapToListOfInvoiceOut(List<IBillingInvoiceData> invoices, bool isPreviousBalanceAndLatePaymentFeeApplicable, ISelbeLixBillingRepository repo)
        {
            var accountIds = invoices.Select(x => x.AccountUserId).ToList();
            Dictionary<string, ITenantBasicProfile> tenantProfilesDict = null;
            // Profiles load only when there are invoices; otherwise the map stays null, which
            // MapToInvoiceOut checks for. ToDictionary throws if two profiles share a UserId.
            if (accountIds.Count > 0)
            {
                var profiles = repo.GetTenantBasicProfiles();
                tenantProfilesDict = profiles.ToDictionary(x => x.UserId, x => x);
            }

            var appSettingForAllowInvoiceDownload = repo.GetAppSetting("Features", "CanTenantDownloadInvoicePDF");
            // A missing setting turns downloads off; otherwise the value is parsed with false as
            // the fallback.
            bool isAllowTenantsToDownload = ((appSettingForAllowInvoiceDownload != null) && (appSettingForAllowInvoiceDownload.Value.TryParseBool(false)));

            var dueDateInvoiceAppSettings = repo.GetAppSetting("InvoiceNotifier", "InvoiceDueDate");
            var dueDate = dueDateInvoiceAppSettings != null ? dueDateInvoiceAppSettings.Value.TryParseInt(20) : 20;
            // The due-date day falls back to 20 when the setting is missing, unreadable or not
            // positive, so both 0 and -5 become 20.
            dueDate = dueDate > 0 ? dueDate : 20;
            return invoices.Select(invoice => MapToInvoiceOut(
                invoice, isAllowTenantsToDownload, tenantProfilesDict, dueDate,
                isPreviousBalanceAndLatePaymentFeeApplicable, repo)).ToList();
        }

        private static BillingInvoiceOut MapToInvoiceOut(IBillingInvoiceData invoice,
            bool isAllowTenantsToDownload, IReadOnlyDictionary<string, ITenantBasicProfile> tenantProfilesDict, 
            int dueDate, bool isPreviousBalanceAndLatePaymentFeeApplicable, ISelbeLixBillingRepository repo)
        {
            var billingInvoiceOut = new BillingInvoiceOut(invoice, invoice.InvoiceSendData, true);
            var billingProfileRepo = new BillingProfilesRepository(repo);
            // A billing profile mapped to the subscription replaces the invoice's own account user
            // id. That resulting id is the one looked up in the tenant profiles.
            billingInvoiceOut.AccountUserId = (billingProfileRepo.GetMappedBillingProfileIdForSubscription(invoice.SubscriptionId)) ?? invoice.AccountUserId;
            billingInvoiceOut.CanTenantDownload = isAllowTenantsToDownload;
            var userId = billingInvoiceOut.AccountUserId;
            if (tenantProfilesDict != null && tenantProfilesDict.ContainsKey(userId))
            {
                var tenantProfile = tenantProfilesDict[userId];
                billingInvoiceOut.IsOfflinePayment = tenantProfile.IsInvoiceManual;
            }

            // With dueDate 20 and a start on the 1st, adding one month and then 19 days lands on
            // the 20th of the next month.
            billingInvoiceOut.InvoiceDueDate = billingInvoiceOut.InvoiceStartTime.AddMonths(1).AddDays(dueDate - 1);
            billingInvoiceOut.TotalAmountToPay = invoice.GetCurrentInvoiceTotal();

            if (isPreviousBalanceAndLatePaymentFeeApplicable)
            {
                billingInvoiceOut.TotalAmountToPay += invoice.LatePaymentFee;
            }

            var subscription = repo.GetSubscriptionById(billingInvoiceOut.Subscription_Id);
            if (subscription != null)
            {
                billingInvoiceOut.PlanName = subscription.PlanName;
                billingInvoiceOut.SubscriptionName = subscription.SubscriptionName;
                var subscriptionProperties = repo.GetSubscriptionProperties(subscription.SubscriptionId).ToList();
                foreach (var prop in subscriptionProperties)
                {
                    // Keys are trimmed before the check, and an existing invoice property wins
                    // over a subscription property with the same trimmed key.
                    if (!invoice.SubscriptionProperties.ContainsKey(prop.Key.Trim()))
                    {
                        invoice.SubscriptionProperties.Add(prop.Key.Trim(), prop.Value.Trim());
                    }
                }
            }

            return billingInvoiceOut;
        }
    }
}
