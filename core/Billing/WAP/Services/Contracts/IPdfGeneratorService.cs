/*
 * Defines the contract for building a PDF for a billing invoice or a user invoice, given its id.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.Billing.WAP.Services.Contracts
{
    public interface IPdfGeneratorService
    {
        InvoicePDF GenerateInvoicePDF(long invoiceId);
        InvoiceUserPDF GenerateUserInvoicePDF(long invoiceId);
    }
}
