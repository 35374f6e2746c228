/*
 * Contract that turns an invoice, its subscription and extra JSON text into send data,
 * synchronously.
 */
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common
{
    public interface IBillingInvoiceProcessor
    {
        IBillingInvoiceSendData Process(IBillingInvoiceData invoice, ISubscriptionData subscription, string additionalInfoJson);
    }
}
