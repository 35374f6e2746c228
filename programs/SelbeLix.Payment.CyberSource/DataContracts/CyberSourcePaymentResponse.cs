/*
 * Holds a payment result received as a flat name-to-value dictionary, copying selected entries
 * into string properties and keeping the whole dictionary as JSON. Echoed request values are read
 * from keys with a req_ prefix that mirror the request's field names, for example amount is read
 * back from req_amount, while result values such as decision, reason_code and auth_amount come
 * from unprefixed keys. The class implements both the request and the response interface, so the
 * echoed values fill the same properties a request carries. The Required and MaxLength attributes
 * only describe limits; they apply when something runs DataAnnotations validation, and the
 * constructor does none.
 */
using SelbeLix.Payment.CyberSource.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace SelbeLix.Payment.CyberSource.DataContracts
{
    public class CyberSourcePaymentResponse : ICyberSourcePaymentRequest, ICyberSourcePaymentResponse
    {
        #region Inherited Properties
        [Required]
        [MaxLength(32)]
        public string AccessKey { get; set; }

        [Required]
        [MaxLength(36)]
        public string MerchantProfileId { get; set; }

        [Required]
        [MaxLength(36)]
        public string TransactionUniqueId { get; set; }

        [Required]
        public string SignedFieldNames { get; set; }

        public string Signature { get; set; }

        public string UnSignedFieldNames { get; set; }

        [Required]
        public string SignedDateTime { get; set; }

        [Required]
        public string Locale { get; set; }

        [Required]
        public string TransactionType { get; set; }

        [Required]
        [MaxLength(50)]
        public string ReferenceNumber { get; set; }

        [Required]
        public string Amount { get; set; }

        [Required]
        [MaxLength(3)]
        public string Currency { get; set; }

        [Required]
        [MaxLength(26)]
        public string PaymentToken { get; set; }

        [Required]
        public string DeviceFingerPrintId { get; set; }

        [Required]
        [MaxLength(50)]
        public string ConsumerId { get; set; }

        [Required]
        public string CustomerIpAddress { get; set; }

        /// <summary>
        /// Unlike most echoed fields this one is not Required, so a result without
        /// req_line_item_count can still pass validation on this property.
        /// </summary>
        [MaxLength(2)]
        public string LineItemsCount { get; set; } // MaxLength(2)

        [Required]
        [MaxLength(100)]
        public string MainCategory { get; set; } //MaxLength(100)

        [Required]
        [MaxLength(100)]
        public string SubCategory1 { get; set; } //MaxLength(100)

        [Required]
        [MaxLength(100)]
        public string SubCategory2 { get; set; } //MaxLength(100)

        [Required]
        [MaxLength(100)]
        public string Language { get; set; } //MaxLength(100)

        /// <summary>
        /// The dictionary constructor never fills LineItems, so it stays null on objects built that
        /// way.
        /// </summary>
        public List<CyberSourcePaymentLineItem> LineItems { get; set; }
        #endregion Inherited Properties
        #region response specific

        /// <summary>
        /// In this response-only region the Request* properties still read req_ keys, while the
        /// rest read unprefixed keys such as auth_time or decision.
        /// </summary>
        [Required]
        [MaxLength(7)]
        public string RequestCardExpiryDate { get; set; }

        [Required]
        [MaxLength(30)]
        public string RequestPaymentMethod { get; set; }

        [MaxLength(20)]
        public string AuthTime { get; set; }

        [MaxLength(15)]
        public string AuthAmount { get; set; }

        [MaxLength(60)]
        public string AuthTransactionReferenceNumber { get; set; }

        [Required]
        [MaxLength(26)]
        public string TransactionId { get; set; }

        [Required]
        [MaxLength(3)]
        public string RequestCardType { get; set; }

        [Required]
        [MaxLength(20)]
        public string RequestCardNumber { get; set; }

        public string ScoreCardScheme { get; set; }

        [Required]
        [MaxLength(5)]
        public string ReasonCode { get; set; }

        [Required]
        [MaxLength(7)]
        public string Decision { get; set; }

        public string DecisionReasonCode { get; set; }

        [Required]
        [MaxLength(255)]
        public string Message { get; set; }

        [Required]
        [MaxLength(256)]
        public string RequestToken { get; set; }

        /// <summary>
        /// Although Required, this is always set by the dictionary constructor, since even an empty
        /// dictionary serializes to "{}".
        /// </summary>
        [Required]
        public string PayloadJson { get; set; }
        #endregion
        #region None Required Fields
        public string EndPointUrl { get; set; }

        public string EmbeddedHtmlInBody { get; set; }

        #endregion None Required Fields

        public CyberSourcePaymentResponse()
        {
        }

        /// <summary>
        /// Each property is set from exactly one key through GetKeyValue. Signature,
        /// UnSignedFieldNames, LineItems, EndPointUrl and EmbeddedHtmlInBody are not assigned and
        /// stay null. A null dictionary throws NullReferenceException at the first lookup.
        /// </summary>
        public CyberSourcePaymentResponse(Dictionary<string, string> paramValues)
        {
            AccessKey = GetKeyValue(paramValues, "req_access_key");
            MerchantProfileId = GetKeyValue(paramValues, "req_profile_id");
            TransactionUniqueId = GetKeyValue(paramValues, "req_transaction_uuid");
            SignedFieldNames = GetKeyValue(paramValues, "signed_field_names");
            SignedDateTime = GetKeyValue(paramValues, "signed_date_time");
            Locale = GetKeyValue(paramValues, "req_locale");
            TransactionType = GetKeyValue(paramValues, "req_transaction_type");
            ReferenceNumber = GetKeyValue(paramValues, "req_reference_number");
            Amount = GetKeyValue(paramValues, "req_amount");
            Currency = GetKeyValue(paramValues, "req_currency");
            PaymentToken = GetKeyValue(paramValues, "req_payment_token");
            DeviceFingerPrintId = GetKeyValue(paramValues, "req_device_fingerprint_id");
            ConsumerId = GetKeyValue(paramValues, "req_consumer_id");
            CustomerIpAddress = GetKeyValue(paramValues, "req_customer_ip_address");
            LineItemsCount = GetKeyValue(paramValues, "req_line_item_count");
            MainCategory = GetKeyValue(paramValues, "req_merchant_defined_data14");
            SubCategory1 = GetKeyValue(paramValues, "req_merchant_defined_data17");
            SubCategory2 = GetKeyValue(paramValues, "req_merchant_defined_data19");
            Language = GetKeyValue(paramValues, "req_merchant_defined_data21");
            RequestCardExpiryDate = GetKeyValue(paramValues, "req_card_expiry_date");
            RequestPaymentMethod = GetKeyValue(paramValues, "req_payment_method");
            AuthTime = GetKeyValue(paramValues, "auth_time");
            AuthAmount = GetKeyValue(paramValues, "auth_amount");
            AuthTransactionReferenceNumber = GetKeyValue(paramValues, "auth_trans_ref_no");
            TransactionId = GetKeyValue(paramValues, "transaction_id");
            RequestCardType = GetKeyValue(paramValues, "req_card_type");
            RequestCardNumber = GetKeyValue(paramValues, "req_card_number");
            ScoreCardScheme = GetKeyValue(paramValues, "score_card_scheme");
            ReasonCode = GetKeyValue(paramValues, "reason_code");
            Decision = GetKeyValue(paramValues, "decision");
            DecisionReasonCode = GetKeyValue(paramValues, "decision_reason_code");
            Message = GetKeyValue(paramValues, "message");
            RequestToken = GetKeyValue(paramValues, "request_token");
            // Serializing the whole dictionary keeps every received key, including ones with no
            // property; for example {"decision":"a","x":"b"} is stored as that same JSON object
            // text.
            PayloadJson = JsonConvert.SerializeObject(paramValues);
        }

        /// <summary>
        /// TryGetValue overwrites the "" initializer with null when the key is absent, so a missing
        /// key yields null, not an empty string; without auth_amount, AuthAmount is null. A present
        /// key returns its value unchanged, even when that value is empty.
        /// </summary>
        private string GetKeyValue(Dictionary<string, string> paramValues, string key)
        {
            string val = "";
            paramValues.TryGetValue(key, out val);
            return val;
        }

        /// <summary>
        /// string.Format renders null arguments as empty text, so a sparse response still formats,
        /// for example "Reference Number: ," when req_reference_number was missing. The bracketed
        /// prefix comes from GetType, so a subclass prints its own name.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}] Reference Number: {1}, Response Transaction Type: {2}, Tx UUID: {3}, Payment Token: {4}, Amount: {5}, Auth Amount: {6}",
                                this.GetType().Name,
                                ReferenceNumber,
                                TransactionType,
                                TransactionUniqueId,
                                PaymentToken,
                                Amount,
                                AuthAmount);
        }
    }
}
