/*
 * Decides whether a profile-create response can be accepted by running checks in a fixed order and
 * stopping at the first that fails. The signature over the posted fields is checked first, before
 * any database work. Then the single stored request transaction matching the response's unique id
 * and reference number is loaded. Its deserialized payload and row are compared with the response
 * on unique id, transaction type, amount and currency. Most failing checks log through
 * CyberSourceValidationHelpers, and any failure yields false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.CyberSource.DataContracts;
using SelbeLix.Payment.Persistence.Sql;
using Newtonsoft.Json;

namespace SelbeLix.Payment.CyberSource.Helpers
{
    internal class CyberSourceCreateProfileValidationHelper
    {
        private const string messagePrefix = "CyberSourceCreateProfileResponse verification failed. ";

        public static bool IsTrustedResponse(
            CyberSourceProfileCreateResponse profileResponse,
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
            // The repository is disposed as soon as the matching rows are in a list; the later
            // checks work only on that list.
            using (IPaymentRepository db = factory.Create())
            {
                requestTransactions = CyberSourceValidationHelpers.GetRequestTxs(db, profileResponse.TransactionUniqueId, profileResponse.ReferenceNumber);
            }
            if (!CyberSourceValidationHelpers.VerifyRequestTxsCount(requestTransactions, responseAsString, messagePrefix))
            {
                return false;
            }

            // Cannot throw here, since the count check above passes only for exactly one
            // transaction.
            var requestTransaction = requestTransactions.Single();
            var profileRequest = JsonConvert.DeserializeObject<CyberSourceProfileCreateRequest>(requestTransaction.Payload);
            if (!CyberSourceValidationHelpers.VerifyTransactionUniqueId(profileRequest.TransactionUniqueId, profileResponse.TransactionUniqueId, messagePrefix, responseAsString))
            {
                return false;
            }

            if (!CyberSourceValidationHelpers.VerifyTransactionType(requestTransaction.GatewayTransactionType, profileResponse.TransactionType, messagePrefix, responseAsString))
            {
                return false;
            }


            // The stored decimal amount is compared with the response's amount string after it is
            // parsed.
            if (!CyberSourceValidationHelpers.VerifyAmount(requestTransaction.Amount, profileResponse.Amount, messagePrefix, responseAsString))
            {
                return false;
            }

            if (!CyberSourceValidationHelpers.VerifyCurrency(profileRequest.Currency, profileResponse.Currency, messagePrefix, responseAsString))
            {
                return false;
            }
            
            return true;
        }
    }
}
