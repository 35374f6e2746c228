/*
 * Gateway call outcome: a success flag, an untyped Result, a decision, a reason code, a message,
 * and whether to provide a retry URL.
 */
namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface IPaymentServiceResult
    {
        bool IsSuccess { get; set; }

        object Result { get; set; }

        string Decision { get; set; }

        string ReasonCode { get; set; }

        string Message { get; set; }

        bool ProvideUrlToRetry { get; set; }
    }
}
