/*
 * Provides the individual checks that the response validation helpers chain together. Each Verify
 * method compares a value from the stored request with one from the response. When they differ, it
 * writes an error containing the message prefix and the response text, then returns the boolean
 * result; the caller stops at the first false. GetRequestTxs supplies the rows those checks
 * compare against.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SelbeLix.Payment.Contracts;
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Payment.Persistence.Sql;

namespace SelbeLix.Payment.CyberSource.Helpers
{
    internal static class CyberSourceValidationHelpers
    {
        /// <summary>
        /// Source name passed with every error this class writes.
        /// </summary>
        private const string LogSource = "SelbeLix.WAP.Billing.Payments";

        /// <summary>
        /// Null equals only null. Otherwise the comparison is ordinal and ignores case, so "usd"
        /// and "USD" match while null and "" do not.
        /// </summary>
        internal static bool EqualsIgnoreCase(this string a, string b)
        {
            if (a == null)
            {
                return b == null;
            }

            return a.Equals(b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns false without logging when paramValues is null or lacks either the signature or
        /// the signed_field_names entry; only a computed mismatch is logged.
        /// </summary>
        internal static bool IsResponseSignatureMatching(IDictionary<string, string> paramValues, string secretKey, string messagePrefix, object responseAsString)
        {
            if (paramValues == null)
            {
                return false;
            }

            if (!paramValues.ContainsKey("signature") || !paramValues.ContainsKey("signed_field_names"))
            {
                return false;
            }

            var computedSignature = Security.sign(paramValues, secretKey);
            var responseSignature = paramValues["signature"];
            // Plain ordinal comparison, so signatures that differ only in letter case count as a
            // mismatch.
            var signatureMatching = computedSignature.Equals(responseSignature);

            if (!signatureMatching)
            {
                var errorMessage = string.Format("{0} Signature in the response does not match with computed signature of signed field.\n{1}", messagePrefix, responseAsString);
                Log.WriteError(LogSource, errorMessage);
            }

            return signatureMatching;
        }

        internal static List<IPaymentTransaction> GetRequestTxs(IPaymentRepository db, string transactionUniqueId, string referenceNumber)
        {
            // Guid.Parse throws FormatException for a malformed id, so a bad id surfaces as an
            // exception rather than a false result.
            var responseTransactionGuid = Guid.Parse(transactionUniqueId);
            // Keeps only request-direction rows whose reference number matches ignoring case and
            // whose unique id equals the parsed GUID.
            return db.GetPaymentTransactions().Where(
                t => t.ReferenceNumber.Equals(referenceNumber, StringComparison.OrdinalIgnoreCase) &&
                     t.TransactionUniqueId.Equals(responseTransactionGuid) &&
                     t.CommunicationType == PaymentCommunicationType.Request).ToList();
        }

        internal static bool VerifyRequestTxsCount(List<IPaymentTransaction> requestTransactions, string responseAsString, string messagePrefix)
        {
            // Zero rows leaves nothing to compare with, and two or more would make the match
            // ambiguous, so only exactly one passes.
            if (requestTransactions.Count == 1)
            {
                return true;
            }

            var errorMessage = string.Format("{0} Request transactions count is not 1. Requests Count: {1}\n{2}", messagePrefix, requestTransactions.Count, responseAsString);
            Log.WriteError(LogSource, errorMessage);
            return false;

        }

        internal static bool VerifyTransactionUniqueId(string requestTxUniqueId, string responseTxUniqueId, string messagePrefix, string responseAsString)
        {
            if (EqualsIgnoreCase(requestTxUniqueId, responseTxUniqueId))
            {
                return true;
            }

            var errorMessage = string.Format("{0} Transaction UniqueId does not match. Request TransactionUID: {1}\n{2}", messagePrefix, requestTxUniqueId, responseAsString);
            Log.WriteError(LogSource, errorMessage);
            return false;
        }

        internal static bool VerifyTransactionType(string requestTxType, string responseTxType, string messagePrefix, string responseAsString)
        {
            if (EqualsIgnoreCase(requestTxType, responseTxType))
            {
                return true;
            }
            var errorMessage = string.Format("{0} TransactionType from gateway does not match. Request TransactionType: {1}, Response Tx Type: {2}\n{3}", messagePrefix, requestTxType, responseTxType, responseAsString);
            Log.WriteError(LogSource, errorMessage);
            return false;
        }

        internal static bool VerifyCurrency(string reqCurrency, string resCurrency, string messagePrefix, string responseAsString)
        {
            if (EqualsIgnoreCase(reqCurrency, resCurrency)) 
            {
                return true;
            }
            var errorMessage = string.Format("{0} Currency does not match. Request Currency: {1}, Response Currency: {2}\n{3}", messagePrefix, reqCurrency, resCurrency, responseAsString);
            Log.WriteError(LogSource, errorMessage);
            return false;
        }

        internal static bool VerifyAmount(decimal reqTxAmount, string paymentResponseAmountStr, string messagePrefix, string responseAsString)
        {
            // decimal.Parse throws on null or malformed text. Invariant culture keeps the dot as
            // the decimal separator regardless of server locale.
            var paymentResponseAmount = decimal.Parse(paymentResponseAmountStr, CultureInfo.InvariantCulture);
            // Decimal equality ignores trailing zeros, so a stored 10.5 matches a response of
            // "10.50".
            if (reqTxAmount == paymentResponseAmount) 
            {
                return true;
            }
            var errorMessage = string.Format("{0} Amount does not match. Request Amount: {1}, Response Amount: {2}\n{3}", messagePrefix, reqTxAmount, paymentResponseAmountStr, responseAsString);
            Log.WriteError(LogSource, errorMessage);
            return false;
        }
    }
}
