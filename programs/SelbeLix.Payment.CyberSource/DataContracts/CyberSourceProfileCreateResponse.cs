/*
 * Turns the name-to-value dictionary returned for a CyberSource profile-create call into typed
 * string properties. The constructor reads each property from one fixed key. Most echoed request
 * values come from keys prefixed req_, while results such as decision, reason_code and
 * transaction_id come from unprefixed keys. Every lookup goes through GetKeyValue, and the whole
 * dictionary is also serialized into PayloadJson, so keys with no matching property are still
 * kept. The Required and MaxLength attributes only declare limits; nothing in this class checks
 * them.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using SelbeLix.Payment.CyberSource.Interfaces;
using Newtonsoft.Json;

namespace SelbeLix.Payment.CyberSource.DataContracts
{
    /// <summary>
    /// Implements the create-request interface as well as the response one, so the request fields
    /// it echoes can be read through ICyberSourceProfileCreateRequest.
    /// </summary>
    public class CyberSourceProfileCreateResponse : ICyberSourceProfileCreateRequest, ICyberSourceProfileCreateResponse
    {
        #region ICyberSourceProfileCreateRequest Members

        [Required, MaxLength(32)]
        public string AccessKey { get; set; }

        [Required, MaxLength(36)]
        public string MerchantProfileId { get; set; }

        [Required, MaxLength(36)]
        public string TransactionUniqueId { get; set; }

        [Required]
        public string SignedFieldNames { get; set; }

        /// <summary>
        /// Signature and UnSignedFieldNames have no attributes, and the dictionary constructor does
        /// not assign them, so after that constructor they stay null.
        /// </summary>
        public string Signature { get; set; }

        public string UnSignedFieldNames { get; set; }

        [Required]
        public string SignedDateTime { get; set; }

        [Required]
        public string Locale { get; set; }

        [Required]
        public string TransactionType { get; set; }

        [Required, MaxLength(50)]
        public string ReferenceNumber { get; set; }

        [Required]
        public string Amount { get; set; }

        /// <summary>
        /// MaxLength(3) allows a value like "USD"; a longer string is still assigned by the
        /// constructor, because the limit is only declared here.
        /// </summary>
        [Required, MaxLength(3)]
        public string Currency { get; set; }

        [Required, MaxLength(60)]
        public string BillingFirstName { get; set; }

        [Required, MaxLength(60)]
        public string BillingLastName { get; set; }

        [MaxLength(40)]
        public string BillingCompany { get; set; }

        [Required, MaxLength(60)]
        public string BillingAddress1 { get; set; }

        [MaxLength(60)]
        public string BillingAddress2 { get; set; }

        [Required, MaxLength(50)]
        public string BillingCity { get; set; }

        [Required, MaxLength(60)]
        public string BillingState { get; set; }

        [Required, MaxLength(10)]
        public string BillingPostalCode { get; set; }

        [Required, MaxLength(2)]
        public string BillingCountryCode { get; set; }

        [Required, MaxLength(15)]
        public string BillingPhoneNumber { get; set; }

        [Required, MaxLength(255)]
        public string BillingEmailAddress { get; set; }

        /// <summary>
        /// The shipping fields carry MaxLength but not Required, so an instance with no shipping
        /// data still satisfies these attributes.
        /// </summary>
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

        public string EndPointUrl
        { get; set; }

        #endregion

        #region ICyberSourceProfileCreateResponse Members

        [Required, MaxLength(7)]
        public string RequestCardExpiryDate { get; set; }

        [Required, MaxLength(30)]
        public string RequestPaymentMethod { get; set; }

        [MaxLength(20)]
        public string AuthTime
        { get; set; }

        [Required, MaxLength(26)]
        public string TransactionId { get; set; }

        [Required, MaxLength(3)]
        public string RequestCardType { get; set; }

        [Required, MaxLength(20)]
        public string RequestCardNumber { get; set; }

        public string ScoreCardScheme { get; set; }

        [MaxLength(26)]
        public string PaymentToken { get; set; }

        [Required, MaxLength(5)]
        public string ReasonCode { get; set; }

        [Required, MaxLength(7)]
        public string Decision { get; set; }

        public string DecisionReasonCode { get; set; }

        [Required, MaxLength(255)]
        public string Message { get; set; }

        [Required, MaxLength(256)]
        public string RequestToken { get; set; }

        /// <summary>
        /// The dictionary constructor always sets PayloadJson, and an empty dictionary serializes
        /// to "{}", so this value is not null after that constructor.
        /// </summary>
        [Required]
        public string PayloadJson { get; set; }

        #endregion

        #region Constructors
        /// <summary>
        /// Leaves all properties null, for callers that assign the properties themselves.
        /// </summary>
        public CyberSourceProfileCreateResponse()
        {
        }

        /// <summary>
        /// Assigns each property from its own key, and no assignment reads another property, so
        /// their order does not matter. A null dictionary fails at the first GetKeyValue call with
        /// a NullReferenceException. Example: given only "req_amount" = "10.00", Amount becomes
        /// "10.00", PayloadJson holds that one pair, and every other mapped property is null.
        /// </summary>
        public CyberSourceProfileCreateResponse(Dictionary<string, string> paramValues)
        {
            AccessKey = GetKeyValue(paramValues, "req_access_key");
            MerchantProfileId = GetKeyValue(paramValues, "req_profile_id");
            TransactionUniqueId = GetKeyValue(paramValues, "req_transaction_uuid");
            // signed_field_names and signed_date_time are read without the req_ prefix, unlike the
            // echoed request fields around them.
            SignedFieldNames = GetKeyValue(paramValues, "signed_field_names");
            SignedDateTime = GetKeyValue(paramValues, "signed_date_time");
            Locale = GetKeyValue(paramValues, "req_locale");
            TransactionType = GetKeyValue(paramValues, "req_transaction_type");
            ReferenceNumber = GetKeyValue(paramValues, "req_reference_number");
            Amount = GetKeyValue(paramValues, "req_amount");
            Currency = GetKeyValue(paramValues, "req_currency");
            BillingFirstName = GetKeyValue(paramValues,      "req_bill_to_forename");
            BillingLastName  = GetKeyValue(paramValues,      "req_bill_to_surname");
            BillingCompany   = GetKeyValue(paramValues,      "req_bill_to_company_name");
            BillingAddress1  = GetKeyValue(paramValues,      "req_bill_to_address_line1");
            BillingAddress2  = GetKeyValue(paramValues,      "req_bill_to_address_line2");
            BillingCity      = GetKeyValue(paramValues,      "req_bill_to_address_city");
            BillingState     = GetKeyValue(paramValues,      "req_bill_to_address_state");
            BillingPostalCode= GetKeyValue(paramValues,      "req_bill_to_address_postal_code");
            BillingCountryCode = GetKeyValue(paramValues,    "req_bill_to_address_country");
            BillingPhoneNumber = GetKeyValue(paramValues,    "req_bill_to_phone");
            BillingEmailAddress= GetKeyValue(paramValues,    "req_bill_to_email");
            ShippingFirstName  = GetKeyValue(paramValues,    "req_ship_to_forename");
            ShippingLastName   = GetKeyValue(paramValues,    "req_ship_to_surname");
            ShippingCompany    = GetKeyValue(paramValues,    "req_ship_to_company_name");
            ShippingAddress1   = GetKeyValue(paramValues,    "req_ship_to_address_line1");
            ShippingAddress2   = GetKeyValue(paramValues,    "req_ship_to_address_line2");
            ShippingCity       = GetKeyValue(paramValues,    "req_ship_to_address_city");
            ShippingState      = GetKeyValue(paramValues,    "req_ship_to_address_state");
            ShippingPostalCode = GetKeyValue(paramValues,    "req_ship_to_address_postal_code");
            ShippingCountryCode= GetKeyValue(paramValues,    "req_ship_to_address_country");
            ShippingPhoneNumber = GetKeyValue(paramValues,   "req_ship_to_phone");
            ShippingEmailAddress= GetKeyValue(paramValues,   "req_ship_to_email");
            // The response-only properties mix both key styles: card expiry, payment method, card
            // type and card number come from req_ keys, and the rest come from unprefixed keys
            // such as auth_time and reason_code.
            RequestCardExpiryDate = GetKeyValue(paramValues, "req_card_expiry_date");
            RequestPaymentMethod = GetKeyValue(paramValues,  "req_payment_method");
            AuthTime = GetKeyValue(paramValues,              "auth_time");
            TransactionId= GetKeyValue(paramValues,          "transaction_id");
            RequestCardType = GetKeyValue(paramValues,       "req_card_type");
            RequestCardNumber = GetKeyValue(paramValues,     "req_card_number");
            ScoreCardScheme = GetKeyValue(paramValues,       "score_card_scheme");
            PaymentToken = GetKeyValue(paramValues,          "payment_token");
            ReasonCode = GetKeyValue(paramValues,            "reason_code");
            Decision = GetKeyValue(paramValues,              "decision");
            DecisionReasonCode = GetKeyValue(paramValues,    "decision_reason_code");
            Message = GetKeyValue(paramValues,               "message");
            RequestToken = GetKeyValue(paramValues,          "request_token");
            // Serializes the dictionary as received, so keys that no property reads are still
            // kept; a dictionary holding req_amount = "10.00" becomes {"req_amount":"10.00"}.
            PayloadJson = JsonConvert.SerializeObject(paramValues);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Returns the value stored under key, or null when the key is missing, because TryGetValue
        /// assigns default(string) to its out argument on a miss and so replaces the empty-string
        /// start value. Keys are matched by the dictionary's own comparer.
        /// </summary>
        private string GetKeyValue(Dictionary<string, string> paramValues, string key)
        {
            string val = "";
            paramValues.TryGetValue(key, out val);
            return val;
        }
        #endregion

        /// <summary>
        /// Builds a one-line summary from only the reference number, transaction type, transaction
        /// UUID and billing names, so card, token and key values are left out; null values appear
        /// as empty text.
        /// </summary>
        public override string ToString()
        {
            return $"[{GetType().Name}] Reference Number: {ReferenceNumber}, " +
                $"Response Transaction Type: {TransactionType}, Tx UUID: {TransactionUniqueId}, " +
                $"Profile First Name: {BillingFirstName}, Profile Last Name: {BillingLastName}"
                ;
        }
    }
}
