/*
 * Describes an outbound payment request as string properties, each tagged with the external field
 * name it travels under, how it is rendered and whether it is sensitive. An instance is either
 * filled property by property after the parameterless constructor, or built from a name-to-value
 * dictionary that is handed to DataMapper.Map. Every tagged property is a string, including amount
 * and line item count, so any number formatting has to happen before a value is assigned here.
 */
using SelbeLix.Infra.Operations.Common.Helpers;
using SelbeLix.Payment.Contracts.Attributes;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.Payment.CyberSource.Interfaces;
using System.Collections.Generic;

namespace SelbeLix.Payment.CyberSource.DataContracts
{
    public class CyberSourcePaymentRequest : ICyberSourcePaymentRequest
    {
        #region Required

        /// <summary>
        /// Of all tagged fields in this class, only this one and Signature set IsSensitiveData, so
        /// a new secret field needs the flag added explicitly.
        /// </summary>
        [DisplayFieldAttribute(FieldName = "access_key", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false, IsSensitiveData = true)]
        public string AccessKey { get; set; }

        [DisplayFieldAttribute(FieldName = "profile_id", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string MerchantProfileId { get; set; }

        [DisplayFieldAttribute(FieldName = "transaction_uuid", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string TransactionUniqueId { get; set; }

        /// <summary>
        /// Nothing in this class builds SignedFieldNames, UnSignedFieldNames or Signature; callers
        /// set them like any other property, and no check here ties them to the fields actually
        /// present.
        /// </summary>
        [DisplayFieldAttribute(FieldName = "signed_field_names", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string SignedFieldNames { get; set; }

        [DisplayFieldAttribute(FieldName = "signature", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false, IsSensitiveData = true)]
        public string Signature { get; set; }

        [DisplayFieldAttribute(FieldName = "unsigned_field_names", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string UnSignedFieldNames { get; set; }

        [DisplayFieldAttribute(FieldName = "signed_date_time", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string SignedDateTime { get; set; }

        [DisplayFieldAttribute(FieldName = "locale", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string Locale { get; set; }

        [DisplayFieldAttribute(FieldName = "transaction_type", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string TransactionType { get; set; }

        [DisplayFieldAttribute(FieldName = "reference_number", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// Amount, Currency, PaymentToken and ConsumerId are the only fields here with
        /// RenderType.Text; every other tagged field is Hidden.
        /// </summary>
        [DisplayFieldAttribute(FieldName = "amount", RenderType = RenderType.Text, FieldType = FieldType.String, IsEditable = false)]
        public string Amount { get; set; }

        [DisplayFieldAttribute(FieldName = "currency", RenderType = RenderType.Text, FieldType = FieldType.String, IsEditable = false)]
        public string Currency { get; set; }

        [DisplayFieldAttribute(FieldName = "payment_token", RenderType = RenderType.Text, FieldType = FieldType.String, IsEditable = false)]
        public string PaymentToken { get; set; }

        [DisplayFieldAttribute(FieldName = "consumer_id", RenderType = RenderType.Text, FieldType = FieldType.String, IsEditable = false)]
        public string ConsumerId { get; set; }

        [DisplayFieldAttribute(FieldName = "device_fingerprint_id", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string DeviceFingerPrintId { get; set; }

        [DisplayFieldAttribute(FieldName = "customer_ip_address", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string CustomerIpAddress { get; set; }

        /// <summary>
        /// The count is a string, not a number, and nothing here derives it from LineItems, so a
        /// caller with three line items must set "3" itself.
        /// </summary>
        [DisplayFieldAttribute(FieldName = "line_item_count", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string LineItemsCount { get; set; } // MaxLength(2)

        /// <summary>
        /// The category and language values go out under numbered merchant_defined_data names (14,
        /// 17, 19, 21), so property name and wire name differ; the payment response reads them back
        /// from the same numbers with a req_ prefix, so renumbering one side breaks the round trip.
        /// </summary>
        [DisplayFieldAttribute(FieldName = "merchant_defined_data14", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string MainCategory { get; set; } //MaxLength(100)

        [DisplayFieldAttribute(FieldName = "merchant_defined_data17", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string SubCategory1 { get; set; } //MaxLength(100)

        [DisplayFieldAttribute(FieldName = "merchant_defined_data19", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string SubCategory2 { get; set; } //MaxLength(100)

        [DisplayFieldAttribute(FieldName = "merchant_defined_data21", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string Language { get; set; } //MaxLength(100)

        /// <summary>
        /// LineItems is the only property without a DisplayFieldAttribute, so it carries no field
        /// name of its own.
        /// </summary>
        public List<CyberSourcePaymentLineItem> LineItems { get; set; }

        [DisplayFieldAttribute(FieldName = "override_custom_receipt_page", RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string OverrideCustomReceiptPage { get; set; }

        #endregion Required
        #region None Required Fields
        /// <summary>
        /// EndPointUrl and EmbeddedHtmlInBody set no FieldName, and EmbeddedHtmlInBody is the only
        /// field typed FieldType.Html.
        /// </summary>
        [DisplayFieldAttribute(RenderType = RenderType.Hidden, FieldType = FieldType.String, IsEditable = false)]
        public string EndPointUrl { get; set; }

        [DisplayFieldAttribute(RenderType = RenderType.Hidden, FieldType = FieldType.Html, IsEditable = false)]
        public string EmbeddedHtmlInBody { get; set; } 
        #endregion None Required Fields

        /// <summary>
        /// Leaves every property null so it can be set one at a time.
        /// </summary>
        public CyberSourcePaymentRequest() { }

        /// <summary>
        /// Population is delegated to DataMapper.Map instead of assigning each key by hand as the
        /// response classes do, so how dictionary keys are matched to properties is decided by that
        /// mapper.
        /// </summary>
        public CyberSourcePaymentRequest(Dictionary<string, string> paramValues)
        {  
            DataMapper.Map(paramValues, this);
        }
    }
}
