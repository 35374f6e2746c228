/*
 * Carries the form fields for a CyberSource profile-create request as string properties, each tied
 * by a DisplayField attribute to a snake_case field name such as access_key or bill_to_email. An
 * instance is either built empty and filled property by property, or built from a name-to-value
 * dictionary whose copying is handed to DataMapper. The attributes mark every displayed field as
 * not editable and flag only the access key and the signature as sensitive. The shipping
 * properties carry no DisplayField attribute, and the endpoint URL has no field name.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using SelbeLix.Payment.Contracts.Attributes;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.Payment.CyberSource.Interfaces;
using SelbeLix.Infra.Operations.Common.Helpers;

namespace SelbeLix.Payment.CyberSource.DataContracts
{
    /// <summary>
    /// Implements ICyberSourceProfileCreateRequest, which the create response type also implements,
    /// so code written against the interface can read the request values from either object.
    /// </summary>
    public class CyberSourceProfileCreateRequest : ICyberSourceProfileCreateRequest
    {
        #region ICyberSourceProfileCreateRequest Members
        

        /// <summary>
        /// Marked IsSensitiveData, as Signature is further down; these two are the only properties
        /// in this class with that flag set.
        /// </summary>
        [DisplayField(FieldName = "access_key", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false, IsSensitiveData = true)]
        public string AccessKey
        { get; set; }

        [DisplayField(FieldName = "profile_id", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public string MerchantProfileId
        { get; set; }

        [DisplayField(FieldName = "transaction_uuid", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public string TransactionUniqueId
        { get; set; }
        
        /// <summary>
        /// SignedFieldNames and UnSignedFieldNames are each a single string rather than a list, so
        /// any separation of the names inside them is up to whoever fills them.
        /// </summary>
        [DisplayField(FieldName = "signed_field_names", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public string SignedFieldNames
        { get; set; }
        
        [DisplayField(FieldName = "signature", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false, IsSensitiveData = true)]
        public string Signature
        { get; set; }

        [DisplayField(FieldName = "unsigned_field_names", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public string UnSignedFieldNames
        { get; set; }

        [DisplayField(FieldName = "signed_date_time", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public string SignedDateTime
        { get; set; }

        [DisplayField(FieldName = "locale", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public string Locale
        { get; set; }
        
        [DisplayField(FieldName = "transaction_type", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public string TransactionType
        { get; set; }

        [DisplayField(FieldName = "reference_number", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public string ReferenceNumber
        { get; set; }
        
        /// <summary>
        /// Amount is kept as text, not a number, so its formatting, such as the number of decimals,
        /// is passed along exactly as it was set.
        /// </summary>
        [DisplayField(FieldName = "amount", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public string Amount
        { get; set; }

        [DisplayField(FieldName = "currency", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public string Currency
        { get; set; }
        
        /// <summary>
        /// From here through BillingEmailAddress the billing fields use
        /// RenderType.MediumNonEditable instead of Small, which sets them apart from the
        /// transaction fields above.
        /// </summary>
        [DisplayField(FieldName = "bill_to_forename", RenderType = RenderType.MediumNonEditable, FieldType = FieldType.Text, IsEditable = false)]
        public string BillingFirstName
        { get; set; }

        [DisplayField(FieldName = "bill_to_surname", RenderType = RenderType.MediumNonEditable, FieldType = FieldType.Text, IsEditable = false)]
        public string BillingLastName
        { get; set; }

        [DisplayField(FieldName = "bill_to_company_name", RenderType = RenderType.MediumNonEditable, FieldType = FieldType.Text, IsEditable = false)]
        public string BillingCompany
        { get; set; }

        [DisplayField(FieldName = "bill_to_address_line1", RenderType = RenderType.MediumNonEditable, FieldType = FieldType.Text, IsEditable = false)]
        public string BillingAddress1
        { get; set; }

        [DisplayField(FieldName = "bill_to_address_line2", RenderType = RenderType.MediumNonEditable, FieldType = FieldType.Text, IsEditable = false)]
        public string BillingAddress2
        { get; set; }

        [DisplayField(FieldName = "bill_to_address_city", RenderType = RenderType.MediumNonEditable, FieldType = FieldType.Text, IsEditable = false)]
        public string BillingCity
        { get; set; }

        [DisplayField(FieldName = "bill_to_address_state", RenderType = RenderType.MediumNonEditable, FieldType = FieldType.Text, IsEditable = false)]
        public string BillingState
        { get; set; }

        [DisplayField(FieldName = "bill_to_address_postal_code", RenderType = RenderType.MediumNonEditable, FieldType = FieldType.Text, IsEditable = false)]
        public string BillingPostalCode
        { get; set; }

        [DisplayField(FieldName = "bill_to_address_country", RenderType = RenderType.MediumNonEditable, FieldType = FieldType.Text, IsEditable = false)]
        public string BillingCountryCode
        { get; set; }

        [DisplayField(FieldName = "bill_to_phone", RenderType = RenderType.MediumNonEditable, FieldType = FieldType.Text, IsEditable = false)]
        public string BillingPhoneNumber
        { get; set; }

        [DisplayField(FieldName = "bill_to_email", RenderType = RenderType.MediumNonEditable, FieldType = FieldType.Text, IsEditable = false)]
        public string BillingEmailAddress
        { get; set; }

        /// <summary>
        /// The shipping properties have no DisplayField attribute, so unlike every billing property
        /// they have no snake_case field name attached here.
        /// </summary>
        public string ShippingFirstName
        { get; set; }

        public string ShippingLastName
        { get; set; }

        public string ShippingCompany
        { get; set; }

        public string ShippingAddress1
        { get; set; }

        public string ShippingAddress2
        { get; set; }

        public string ShippingCity
        { get; set; }

        public string ShippingState
        { get; set; }

        public string ShippingPostalCode
        { get; set; }

        public string ShippingCountryCode
        { get; set; }

        public string ShippingPhoneNumber
        { get; set; }

        public string ShippingEmailAddress
        { get; set; }
     
        /// <summary>
        /// OverrideCustomReceiptPage appears here and in the update request but has no counterpart
        /// in the response type.
        /// </summary>
        [DisplayField(FieldName = "override_custom_receipt_page", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public string OverrideCustomReceiptPage
        { get; set; }
        
        /// <summary>
        /// EndPointUrl is the one displayed property with no FieldName; it is still marked
        /// non-editable through RenderType.NonEditable.
        /// </summary>
        [DisplayField(RenderType = RenderType.NonEditable, FieldType = FieldType.Text, IsEditable = false)]
        public string EndPointUrl
        { get; set; }

        #endregion


        #region Constructors
        /// <summary>
        /// Leaves every property null; callers set the values they need afterwards.
        /// </summary>
        public CyberSourceProfileCreateRequest()
        {
        }

        /// <summary>
        /// Fills the instance from a dictionary of field values in one call; which keys match which
        /// properties is decided by DataMapper, not by this class.
        /// </summary>
        public CyberSourceProfileCreateRequest(Dictionary<string, string> paramValues)
        {
            DataMapper.Map(paramValues, this);
        }
        #endregion
    }
}
