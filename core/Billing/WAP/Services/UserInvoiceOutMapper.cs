/*
 * Turns invoice data records into BillingUserInvoiceOut objects. The public method gathers shared
 * inputs once: a user-id lookup of tenant profiles, the tenant PDF-download flag and the due-day
 * setting. It then maps each invoice with them through the private method, which sets the
 * offline-payment flag, the due date and the amount to pay.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.Billing.WAP.Services
{
	internal class UserInvoiceOutMapper
	{
	    public static List<BillingUserInvoiceOut> MapToListOfUserInvoiceOut(List<IBillingUserInvoiceData> invoices,
			bool isPreviousBalanceAndLatePaymentFeeApplicable,
			ISelbeLixBillingRepository repo)
		{
			Dictionary<string, ITenantBasicProfile> tenantProfilesDict = null;
			List<string> listString = invoices.Select<IBillingUserInvoiceData, string>((x) => x.AccountUserId).ToList();
			// Profiles are fetched only when there is at least one invoice; for an empty list the
			// dictionary stays null and an empty list is returned.
			if (listString.Count > 0)
			{
				List<ITenantBasicProfile> tenantBasicProfiles = repo.GetTenantBasicProfiles();

				// Keyed by UserId; ToDictionary throws if two profiles share a UserId.
				tenantProfilesDict = tenantBasicProfiles.ToDictionary<ITenantBasicProfile, string, ITenantBasicProfile>((x) => x.UserId, (x) => x);
			}

            var tentantDownloadInvoiceAppSetting = repo.GetAppSetting("Features", "CanTenantDownloadInvoicePDF");
            bool isAllowTenants = tentantDownloadInvoiceAppSetting != null ? tentantDownloadInvoiceAppSetting.Value.TryParseBool(false) : false;
            var invoiceDueDateAppSetting = repo.GetAppSetting("InvoiceNotifier", "InvoiceDueDate");
            // Falls back to 20 when the InvoiceNotifier/InvoiceDueDate setting is absent; the
            // value becomes a day offset in the due-date calculation.
            int dueDate = invoiceDueDateAppSetting != null ? invoiceDueDateAppSetting.Value.TryParseInt(20) : 20;

            return invoices.Select((invoice) => MapToBillingUserInvoiceOut(invoice, isAllowTenants, tenantProfilesDict, dueDate, isPreviousBalanceAndLatePaymentFeeApplicable, repo)).ToList();
		}

		private static BillingUserInvoiceOut MapToBillingUserInvoiceOut(IBillingUserInvoiceData invoice, bool isAllowTenants,
			IReadOnlyDictionary<string, ITenantBasicProfile> tenantProfilesDict, int dueDate, bool isPreviousBalanceAndLatePaymentFeeApplicable, ISelbeLixBillingRepository repo)
		{
			var userInvoiceOut = new BillingUserInvoiceOut(invoice, invoice.InvoiceSendData, true)
			{
				CanTenantDownload = isAllowTenants
			};
			var userId = userInvoiceOut.AccountUserId;
			// An invoice whose user has no profile, or a run with no dictionary, keeps
			// IsOfflinePayment as the constructor set it.
			if (tenantProfilesDict != null && tenantProfilesDict.ContainsKey(userId))
			{
				var profile = tenantProfilesDict[userId];
				userInvoiceOut.IsOfflinePayment = profile.IsInvoiceManual;
			}
			// Start 1 March with dueDate 20: one month later is 1 April, plus 19 days gives 20
			// April; subtracting 1 makes dueDate count from day 1.
			userInvoiceOut.InvoiceDueDate = userInvoiceOut.InvoiceStartTime.AddMonths(1).AddDays(dueDate - 1);
			userInvoiceOut.TotalAmountToPay = invoice.GetCurrentUserInvoiceTotal();
			// The late payment fee is added only when the caller says it applies; for example, a
			// total of 100 with a fee of 5 gives 105.
			if (isPreviousBalanceAndLatePaymentFeeApplicable)
			{
				userInvoiceOut.TotalAmountToPay += invoice.LatePaymentFee;
			}
			return userInvoiceOut;
		}
	}
}
