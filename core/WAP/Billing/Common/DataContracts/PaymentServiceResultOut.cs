/*
 * Concrete payment service result holding success, decision, reason code, message, a retry-URL
 * flag and an untyped Result object.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using SelbeLix.Payment.Contracts.Interfaces;

    public class PaymentServiceResultOut : IPaymentServiceResult
    {
        public bool IsSuccess { get; set; }
        public object Result { get; set; }
        public string Decision { get; set; }
        public string ReasonCode { get; set; }
        public string Message { get; set; }
        public bool ProvideUrlToRetry { get; set; }

        public PaymentServiceResultOut()
        {
        }

        /// <summary>
        /// Hands any IPaymentServiceResult and this instance to DataMapper.Map, giving a concrete
        /// type in place of the interface.
        /// </summary>
        public PaymentServiceResultOut(IPaymentServiceResult paymentServiceResult)
        {
            DataMapper.Map<IPaymentServiceResult, PaymentServiceResultOut>(paymentServiceResult, this);
        }
    }
}
