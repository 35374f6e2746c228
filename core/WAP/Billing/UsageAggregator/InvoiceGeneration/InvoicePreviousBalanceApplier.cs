/*
 * Reads an app setting and, only when it reads as true, sums the current totals of the
 * subscription's earlier invoices not marked Paid into the invoice's PreviousBalance.
 */
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration
{
    /// <summary>
    /// When the InvoiceMonthlyDataGenerator setting IsPreviousBalanceAndLatePaymentFeeApplicable is
    /// on, the invoice carries the unpaid total of the subscription's earlier invoices as its
    /// previous balance.
    /// </summary>
    internal class InvoicePreviousBalanceApplier
    {
        internal static void ApplyPrevBalanceAndLateFeeIfApplicable(BillingInvoiceData invoiceData, ISelbeLixBillingRepository db)
        {
            var setting = db.GetAppSetting("InvoiceMonthlyDataGenerator", "IsPreviousBalanceAndLatePaymentFeeApplicable");
            // A missing setting, or a value that does not read as true, returns early and leaves
            // PreviousBalance as it was.
            if (setting == null || !setting.Value.TryParseBool(false))
            {
                return;
            }
            // Only invoices starting strictly before this one count, so the invoice itself is
            // excluded; any status other than Paid is included.
            var earlierUnpaid = new BillingInvoicesRepository(db).GetBillingInvoices(i => i.SubscriptionId == invoiceData.SubscriptionId
                    && i.InvoiceStartTime < invoiceData.InvoiceStartTime && i.PaymentStatus != InvoicePaymentStatusEnum.Paid).ToList();
            // With no matching invoices the sum is 0; unpaid totals of 40 and 60 give 100.
            invoiceData.PreviousBalance = earlierUnpaid.Sum(i => new BillingInvoiceData(i).GetCurrentInvoiceTotal());
        }
    }
}
