/*
 * Decides whether a profile-update response can be accepted by checking three things in order.
 * First the signature over the posted fields, then that exactly one stored request transaction
 * matches the response's unique id and reference number, and last that the request's unique id and
 * transaction type equal the response's. Unlike the create and payment validations, amount and
 * currency are not compared. The first failing check returns false.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.CyberSource.DataContracts;
using SelbeLix.Payment.Persistence.Sql;
using Newtonsoft.Json;

namespace SelbeLix.Payment.CyberSource.Helpers
{
    internal class CyberSourceUpdateProfileValidationHelper
    {
        private const string messagePrefix = "CyberSourceUpdateProfileResponse verification failed. ";
        
        public static bool IsTrustedResponse(
            CyberSourceProfileUpdateResponse profileResponse,
            Dictionary<string, string> paramValues,
            IPaymentRepositoryFactory factory,
            string secretKey)
        {
            var responseAsString = profileResponse.ToString();

            if (!CyberSourceValidationHelpers.IsResponseSignatureMatching(paramValues, secretKey, messagePrefix, responseAsString))
            {
                return false;
            }

            List<IPaymentTransaction> requestTransactions;
            // The list is materialized inside the using block, so the repository is released
            // before the comparisons run.
            using (IPaymentRepository db = factory.Create())
            {
                requestTransactions = CyberSourceValidationHelpers.GetRequestTxs(db, profileResponse.TransactionUniqueId, profileResponse.ReferenceNumber);
            }
            if (!CyberSourceValidationHelpers.VerifyRequestTxsCount(requestTransactions, responseAsString, messagePrefix))
            {
                return false;
            }

            // Single cannot throw here because the count check has already confirmed exactly one
            // element.
            var requestTransaction = requestTransactions.Single();
            var profileRequest = JsonConvert.DeserializeObject<CyberSourceProfileUpdateRequest>(requestTransaction.Payload);
            if (!CyberSourceValidationHelpers.VerifyTransactionUniqueId(profileRequest.TransactionUniqueId, profileResponse.TransactionUniqueId, messagePrefix, responseAsString))
            {
                return false;
            }

            if (!CyberSourceValidationHelpers.VerifyTransactionType(requestTransaction.GatewayTransactionType, profileResponse.TransactionType, messagePrefix, responseAsString))
            {
                return false;                
            }

            return true;
        }
    }
}
