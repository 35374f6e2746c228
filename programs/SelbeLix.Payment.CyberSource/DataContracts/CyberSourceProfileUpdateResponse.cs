/*
 * Holds the result of a profile update received as a flat name-to-value dictionary: the echoed
 * request values, full billing and shipping contact details, card details, the requested and
 * returned payment tokens, and the decision fields. The dictionary constructor copies one key per
 * property through GetKeyValue and stores the whole dictionary as JSON in PayloadJson, so values
 * without a property are still retained. It implements both the profile update request and
 * response interfaces, so one instance carries both the sent and the received values. The
 * validation attributes only describe limits; nothing in this class checks them.
 */
using SelbeLix.Payment.CyberSource.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;

namespace SelbeLix.Payment.CyberSource.DataContracts
{
    public class CyberSourceProfileUpdateResponse : ICyberSourceProfileUpdateRequest, ICyberSourceProfileUpdateResponse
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

        /// <summary>
        /// Unlike the payment response, no amount or auth amount is kept here; Currency is still
        /// echoed from req_currency.
        /// </summary>
        [Required]
        [MaxLength(3)]
        public string Currency { get; set; }

        /// <summary>
        /// Every billing field is Required except company and second address line, while no
        /// shipping field below is Required, so validation accepts a result with no shipping data
        /// at all.
        /// </summary>
        [Required]
        [MaxLength(60)]
        public string BillingFirstName { get; set; }

        [Required]
        [MaxLength(60)]
        public string BillingLastName { get; set; }

        [MaxLength(40)]
        public string BillingCompany { get; set; }

        [Required]
        [MaxLength(60)]
        public string BillingAddress1 { get; set; }

        [MaxLength(60)]
        public string BillingAddress2 { get; set; }

        [Required]
        [MaxLength(50)]
        public string BillingCity { get; set; }

        [Required]
        [MaxLength(60)]
        public string BillingState { get; set; }

        [Required]
        [MaxLength(10)]
        public string BillingPostalCode { get; set; }

        /// <summary>
        /// Country codes are capped at 2 characters, so a two-letter code such as "US" passes and a
        /// three-letter value fails MaxLength validation.
        /// </summary>
        [Required]
        [MaxLength(2)]
        public string BillingCountryCode { get; set; }

        [Required]
        [MaxLength(15)]
        public string BillingPhoneNumber { get; set; }

        [Required]
        [MaxLength(255)]
        public string BillingEmailAddress { get; set; }

        [MaxLength(60)]
        public string ShippingFirstName { get; set; }

        [MaxLength(60)]
        public string ShippingLastName { get; set; }

        [MaxLength(40)]
        public string ShippingCompany { get; set; }

        [MaxLength(60)]
        public string ShippingAddress1 { get; set; }

        [MaxLength(60)]
        public string ShippingAddress2 { get; set; }

        [MaxLength(50)]
        public string ShippingCity { get; set; }

        [MaxLength(50)]
        public string ShippingState { get; set; }

        [MaxLength(10)]
        public string ShippingPostalCode { get; set; }

        [MaxLength(2)]
        public string ShippingCountryCode { get; set; }

        [MaxLength(15)]
        public string ShippingPhoneNumber { get; set; }

        [MaxLength(255)]
        public string ShippingEmailAddress { get; set; }

        /// <summary>
        /// OverrideCustomReceiptPage and EndPointUrl sit in the inherited region; the constructor
        /// fills the first from req_override_custom_receipt_page but never sets EndPointUrl, which
        /// stays null.
        /// </summary>
        public string OverrideCustomReceiptPage { get; set; }

        public string EndPointUrl { get; set; }
        #endregion Inherited Properties 

        #region response specific

        /// <summary>
        /// As in the payment response, the Request* card and payment method fields read req_ keys,
        /// while the rest of this region reads unprefixed keys.
        /// </summary>
        [Required]
        [MaxLength(7)]
        public string RequestCardExpiryDate { get; set; }

        [Required]
        [MaxLength(30)]
        public string RequestPaymentMethod { get; set; }

        [MaxLength(20)]
        public string AuthTime { get; set; }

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

        /// <summary>
        /// RequestPaymentToken is the token echoed from req_payment_token and is Required, while
        /// PaymentToken comes from the unprefixed payment_token key and is optional, so one result
        /// can hold both the token that was sent and a possibly different one that came back.
        /// </summary>
        [Required]
        [MaxLength(26)]
        public string RequestPaymentToken { get; set; }

        [MaxLength(26)]
        public string PaymentToken { get; set; }

        /// <summary>
        /// This flag is not read from the dictionary; objects built by the dictionary constructor
        /// get false until a caller sets it.
        /// </summary>
        public bool AllowPaymentTokenUpdate { get; set; }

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

        [Required]
        public string PayloadJson { get; set; }
        #endregion
        public CyberSourceProfileUpdateResponse()
        {
        }

        /// <summary>
        /// Each property takes exactly one key, and billing and shipping values map from bill_to_
        /// and ship_to_ keys, for example req_bill_to_forename to BillingFirstName. Signature,
        /// UnSignedFieldNames and EndPointUrl stay null and AllowPaymentTokenUpdate stays false. A
        /// null dictionary throws NullReferenceException at the first lookup.
        /// </summary>
        public CyberSourceProfileUpdateResponse(Dictionary<string, string> paramValues)
        {
            AccessKey = GetKeyValue(paramValues, "req_access_key");
            MerchantProfileId = GetKeyValue(paramValues, "req_profile_id");
            TransactionUniqueId = GetKeyValue(paramValues, "req_transaction_uuid");
            SignedFieldNames = GetKeyValue(paramValues, "signed_field_names");
            SignedDateTime = GetKeyValue(paramValues, "signed_date_time");
            Locale = GetKeyValue(paramValues, "req_locale");
            TransactionType = GetKeyValue(paramValues, "req_transaction_type");
            ReferenceNumber = GetKeyValue(paramValues, "req_reference_number");
            Currency = GetKeyValue(paramValues, "req_currency");
            BillingFirstName = GetKeyValue(paramValues, "req_bill_to_forename");
            BillingLastName = GetKeyValue(paramValues, "req_bill_to_surname");
            BillingCompany = GetKeyValue(paramValues, "req_bill_to_company_name");
            BillingAddress1 = GetKeyValue(paramValues, "req_bill_to_address_line1");
            BillingAddress2 = GetKeyValue(paramValues, "req_bill_to_address_line2");
            BillingCity = GetKeyValue(paramValues, "req_bill_to_address_city");
            BillingState = GetKeyValue(paramValues, "req_bill_to_address_state");
            BillingPostalCode = GetKeyValue(paramValues, "req_bill_to_address_postal_code");
            BillingCountryCode = GetKeyValue(paramValues, "req_bill_to_address_country");
            BillingPhoneNumber = GetKeyValue(paramValues, "req_bill_to_phone");
            BillingEmailAddress = GetKeyValue(paramValues, "req_bill_to_email");
            ShippingFirstName = GetKeyValue(paramValues, "req_ship_to_forename");
            ShippingLastName = GetKeyValue(paramValues, "req_ship_to_surname");
            ShippingCompany = GetKeyValue(paramValues, "req_ship_to_company_name");
            ShippingAddress1 = GetKeyValue(paramValues, "req_ship_to_address_line1");
            ShippingAddress2 = GetKeyValue(paramValues, "req_ship_to_address_line2");
            ShippingCity = GetKeyValue(paramValues, "req_ship_to_address_city");
            ShippingState = GetKeyValue(paramValues, "req_ship_to_address_state");
            ShippingPostalCode = GetKeyValue(paramValues, "req_ship_to_address_postal_code");
            ShippingCountryCode = GetKeyValue(paramValues, "req_ship_to_address_country");
            ShippingPhoneNumber = GetKeyValue(paramValues, "req_ship_to_phone");
            ShippingEmailAddress = GetKeyValue(paramValues, "req_ship_to_email");
            RequestCardExpiryDate = GetKeyValue(paramValues, "req_card_expiry_date");
            RequestPaymentMethod = GetKeyValue(paramValues, "req_payment_method");
            AuthTime = GetKeyValue(paramValues, "auth_time");
            TransactionId = GetKeyValue(paramValues, "transaction_id");
            RequestCardType = GetKeyValue(paramValues, "req_card_type");
            RequestCardNumber = GetKeyValue(paramValues, "req_card_number");
            ScoreCardScheme = GetKeyValue(paramValues, "score_card_scheme");
            RequestPaymentToken = GetKeyValue(paramValues, "req_payment_token");
            PaymentToken = GetKeyValue(paramValues, "payment_token");
            ReasonCode = GetKeyValue(paramValues, "reason_code");
            Decision = GetKeyValue(paramValues, "decision");
            DecisionReasonCode = GetKeyValue(paramValues, "decision_reason_code");
            Message = GetKeyValue(paramValues, "message");
            RequestToken = GetKeyValue(paramValues, "request_token");
            OverrideCustomReceiptPage = GetKeyValue(paramValues, "req_override_custom_receipt_page");
            // Keeps every received key, including those with no property here, and stores "{}" for
            // an empty dictionary.
            PayloadJson = JsonConvert.SerializeObject(paramValues);
        }

        /// <summary>
        /// A missing key produces null because TryGetValue resets the out value to its default,
        /// discarding the "" initializer; a result without req_ship_to_company_name leaves
        /// ShippingCompany null.
        /// </summary>
        private string GetKeyValue(Dictionary<string, string> paramValues, string key)
        {
            string val = "";
            paramValues.TryGetValue(key, out val);
            return val;
        }

        /// <summary>
        /// Prints the billing names rather than tokens or amounts; string.Format renders null as
        /// empty text, so a missing req_bill_to_surname ends the line with "Profile Last Name: ".
        /// </summary>
        public override string ToString()
        {
            return string.Format("[{0}] Reference Number: {1}, Response Transaction Type: {2}, Tx UUID: {3}, Profile First Name: {4}, Profile Last Name: {5}",
                                this.GetType().Name,
                                ReferenceNumber,
                                TransactionType,
                                TransactionUniqueId,
                                BillingFirstName,
                                BillingLastName);
        }

    }
}
