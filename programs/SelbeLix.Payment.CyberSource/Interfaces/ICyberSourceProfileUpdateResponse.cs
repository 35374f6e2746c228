/*
 * Declares the string values read back after a profile update: every property of the create
 * response, plus RequestPaymentToken.
 */
namespace SelbeLix.Payment.CyberSource.Interfaces
{
    public interface ICyberSourceProfileUpdateResponse
    {
        string RequestCardExpiryDate { get; set; }

        string RequestPaymentMethod { get; set; }

        string AuthTime { get; set; }

        string SignedDateTime { get; set; }

        string TransactionId { get; set; }

        string RequestCardType { get; set; }

        string RequestCardNumber { get; set; }

        string ScoreCardScheme { get; set; }

        string PaymentToken { get; set; }

        string ReasonCode { get; set; }

        string Decision { get; set; }

        string DecisionReasonCode { get; set; }

        string Message { get; set; }

        string RequestToken { get; set; }

        string PayloadJson { get; set; }

        /// <summary>
        /// RequestPaymentToken is a separate string from PaymentToken, and nothing here ties the
        /// two values together or says which one to use.
        /// </summary>
        string RequestPaymentToken { get; set; }
    }
}
