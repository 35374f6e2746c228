/*
 * Outcome of a payment service call: success flag, decision, reason code, message, retry-URL flag
 * and an untyped Result that callers must cast.
 */
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.Contracts.DataContracts
{
    public class PaymentServiceResult : IPaymentServiceResult
    {
        public bool IsSuccess { get; set; }

        public object Result { get; set; }

        public string Decision { get; set; }

        public string ReasonCode { get; set; }

        public string Message { get; set; }

        public bool ProvideUrlToRetry { get; set; }

        public PaymentServiceResult()
        {
        }
    }
}
