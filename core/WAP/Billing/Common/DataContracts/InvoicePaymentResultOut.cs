/*
 * Result of paying one invoice: success flag, invoice id, reason code and message.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class InvoicePaymentResultOut
    {
        public bool IsSuccess { get; set; }
        public long InvoiceId { get; set; }
        public string ReasonCode { get; set; }
        public string Message { get; set; }
    }
}
