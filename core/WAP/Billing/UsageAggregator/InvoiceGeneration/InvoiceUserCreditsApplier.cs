using System;
using System.Linq;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;

namespace SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration
{
	/// <summary>
	/// This Utility handles user credits for each invoice and its applicable user
	/// It allows offset of invoice amount with available credit balanace for the customer
	/// If credits is less than invoice total , it would be fully consumed and reduce the required amount to pay.
	/// In case, user credits is larger than invoice total. user credits would be adjusted accordingly and balanace amount can used in next invoice as well.
	/// In the operation, 
	/// Updation of user's credit balance
	/// Updation of user's credit Log table
	/// Updation of Invoice line item
	/// </summary>
	class InvoiceUserCreditsApplier
	{
		/// <summary>
		/// Offsets the current invoice total with the user's credit balance in the invoice
		/// currency. Nothing is saved here, so the caller must save the balance change, the line
		/// item and the log entry together.
		/// </summary>
		internal static void ApplyUserCreditsIfApplicable(BillingInvoiceData invoiceData, bool shouldIncludeSubscriptionIdInInvoiceLineItems, ISelbeLixBillingRepository db, List<IAppSettingData> invoicePdfSettings = null)
		{
			decimal invoiceAmount = invoiceData.GetCurrentInvoiceTotal();
			// A zero or negative total (already covered by earlier credits) gets no credit line
			// and leaves the balance as it is.
			if (invoiceAmount <= 0)
			{
				return;
			}

			// Only the first credit row for this user and currency is used, so credits in another
			// currency never apply.
			var userCredits = db.GetUserCredits(x => x.UserId == invoiceData.AccountUserId && x.ISOCurrencySymbol == invoiceData.ISOCurrencySymbol).FirstOrDefault();

			if (userCredits == null || userCredits.CreditBalance <= 0)
			{
				return;
			}

			var userCreditsDisplayName = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "UserCreditsDisplayName");
			var forSubscriptionIdDisplayName = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "ForSubscriptionDisplayName");


			// Consumes no more than the invoice needs, e.g. balance 150 and total 100 consume 100
			// and leave 50; balance 30 and total 100 consume all 30.
			var amountToConsume = Math.Min(userCredits.CreditBalance, invoiceAmount);
			var lineItemLabel = userCreditsDisplayName + " '" + invoiceData.AccountUserId + "'";
			if (shouldIncludeSubscriptionIdInInvoiceLineItems)
			{
				lineItemLabel = lineItemLabel + " " + forSubscriptionIdDisplayName + " " + invoiceData.SubscriptionId;
			}

			// The line item and the log entry both carry the negative amount, so the line lowers
			// the invoice total.
			decimal creditsToConsume = amountToConsume * -1;

			InvoiceGenerationHelper.AddBillingInvoiceLineItem(lineItemLabel, 1, null, creditsToConsume, creditsToConsume, invoiceData, "UserCredits", "UserCredits");
			// The balance never goes below zero because the amount is capped by the balance above.
			userCredits.CreditBalance -= amountToConsume;


			var commentMessage = string.Format("Credits consumed for Invoice Id {0} of Subscription '{1}' for the month {2}", invoiceData.Id, invoiceData.SubscriptionId, invoiceData.InvoiceStartTime);
			UserCreditsLogData userCreditsLogData = new UserCreditsLogData
			{
				UserId = invoiceData.AccountUserId,
				Amount = creditsToConsume ,
				ISOCurrencySymbol = invoiceData.ISOCurrencySymbol,
				CreatedTime = DateTime.UtcNow,
				AddedBy = "Invoice",
				Comments = commentMessage
			};
			db.Add(userCreditsLogData);
		}
	}
}
