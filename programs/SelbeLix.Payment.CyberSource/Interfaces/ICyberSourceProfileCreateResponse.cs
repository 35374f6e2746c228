/*
 * Declares the string values read back after a profile create. They include the decision and
 * reason codes, the card and payment details from the request, the payment token, and the raw
 * payload as JSON.
 */
namespace SelbeLix.Payment.CyberSource.Interfaces
{
    public interface ICyberSourceProfileCreateResponse
    {
        string RequestCardExpiryDate { get; set; }

        string RequestPaymentMethod { get; set; }

        string AuthTime { get; set; }

        string SignedDateTime { get; set; }

        string TransactionId { get; set; }

        string RequestCardType { get; set; }

        string RequestCardNumber { get; set; }

        string ScoreCardScheme { get; set; }

        /// <summary>
        /// PaymentToken has the same name and type as the property on the update request, so a
        /// caller can carry it across by hand.
        /// </summary>
        string PaymentToken { get; set; }

        string ReasonCode { get; set; }

        string Decision { get; set; }

        string DecisionReasonCode { get; set; }

        string Message { get; set; }

        string RequestToken { get; set; }

        string PayloadJson { get; set; }
    }
}
