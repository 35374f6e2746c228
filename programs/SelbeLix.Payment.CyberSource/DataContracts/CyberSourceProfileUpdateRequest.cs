/*
 * Holds the form fields for a CyberSource profile-update request, each linked by a DisplayField
 * attribute to a snake_case field name. Compared with the create request, it has no amount,
 * currency, billing or shipping fields, and it adds payment_token and allow_payment_token_update.
 * Values are either set one by one or copied from a dictionary by DataMapper, and every displayed
 * field is marked not editable.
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
    /// Implements ICyberSourceProfileUpdateRequest. The create response type does not implement
    /// this interface, so an update request and a create response cannot stand in for each other.
    /// </summary>
    public class CyberSourceProfileUpdateRequest : ICyberSourceProfileUpdateRequest
    {
        #region ICyberSourceProfileUpdateRequest Members
        

        /// <summary>
        /// As in the create request, AccessKey and Signature are the only properties flagged
        /// IsSensitiveData.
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
        /// PaymentToken is shown as an ordinary field here, without the sensitive flag.
        /// </summary>
        [DisplayField(FieldName = "payment_token", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public string PaymentToken
        { get; set; }

        /// <summary>
        /// AllowPaymentTokenUpdate is the only non-string property and is declared with
        /// FieldType.Text. When the dictionary constructor is used, turning an incoming string such
        /// as "true" into the bool is left to DataMapper.
        /// </summary>
        [DisplayField(FieldName = "allow_payment_token_update", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public bool AllowPaymentTokenUpdate
        { get; set; }

        [DisplayField(FieldName = "override_custom_receipt_page", RenderType = RenderType.Small, FieldType = FieldType.Text, IsEditable = false)]
        public string OverrideCustomReceiptPage
        { get; set; }
        
        [DisplayField(RenderType = RenderType.NonEditable, FieldType = FieldType.Text, IsEditable = false)]
        public string EndPointUrl
        { get; set; }

        #endregion


        #region Constructors
        public CyberSourceProfileUpdateRequest()
        {
        }

        /// <summary>
        /// Copies matching values from the dictionary through DataMapper; properties it leaves
        /// untouched keep their defaults, which are null for strings and false for
        /// AllowPaymentTokenUpdate.
        /// </summary>
        public CyberSourceProfileUpdateRequest(Dictionary<string, string> paramValues)
        {
            DataMapper.Map(paramValues, this);
        }
        #endregion
    }
}
