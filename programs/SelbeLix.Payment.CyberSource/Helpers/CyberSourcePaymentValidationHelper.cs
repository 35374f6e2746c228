/*
 * Decides whether a payment response can be accepted, running the same ordered checks as the
 * profile-create validation. It checks the signature first, then that exactly one stored request
 * transaction matches the response's unique id and reference number. Finally it compares unique
 * id, transaction type, amount and currency between that request and the response. The first
 * failing check ends the run with false.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.CyberSource.DataContracts;
using SelbeLix.Payment.Persistence.Sql;
using Newtonsoft.Json;

namespace SelbeLix.Payment.CyberSource.Helpers
{
    internal class CyberSourcePaymentValidationHelper
    {
        private const string messagePrefix = "CyberSourcePaymentResponse verification failed. ";

        /// <summary>
        /// Takes secretKey before factory, the reverse of the profile helpers, so positional call
        /// sites must not be copied across.
        /// </summary>
        public static bool IsTrustedResponse(
            CyberSourcePaymentResponse paymentResponse,
            Dictionary<string, string> paramValues,
            string secretKey,
            IPaymentRepositoryFactory factory)
        {
            var responseAsString = paymentResponse.ToString();

            if (!CyberSourceValidationHelpers.IsResponseSignatureMatching(paramValues, secretKey, messagePrefix, responseAsString))
            {
                return false;
            }

            List<IPaymentTransaction> requestTransactions;
            using (IPaymentRepository db = factory.Create())
            {
                requestTransactions = CyberSourceValidationHelpers.GetRequestTxs(db, paymentResponse.TransactionUniqueId, paymentResponse.ReferenceNumber);
            }
            if (!CyberSourceValidationHelpers.VerifyRequestTxsCount(requestTransactions, responseAsString, messagePrefix))
            {
                return false;
            }

            var requestTransaction = requestTransactions.Single();
            // The request payload is stored as JSON. Unique id and currency come from this
            // deserialized request, while type and amount come from the stored transaction row.
            var paymentRequest = JsonConvert.DeserializeObject<CyberSourcePaymentRequest>(requestTransaction.Payload);
            if (!CyberSourceValidationHelpers.VerifyTransactionUniqueId(paymentRequest.TransactionUniqueId, paymentResponse.TransactionUniqueId, messagePrefix, responseAsString))
            {
                return false;
            }

            if (!CyberSourceValidationHelpers.VerifyTransactionType(requestTransaction.GatewayTransactionType, paymentResponse.TransactionType, messagePrefix, responseAsString))
            {
                return false;                
            }

            if (!CyberSourceValidationHelpers.VerifyAmount(requestTransaction.Amount, paymentResponse.Amount, messagePrefix, responseAsString))
            {
                return false;
            }

            if (!CyberSourceValidationHelpers.VerifyCurrency(paymentRequest.Currency, paymentResponse.Currency, messagePrefix, responseAsString))
            {
                return false;
            }
            
            return true;
        }
    }
}
