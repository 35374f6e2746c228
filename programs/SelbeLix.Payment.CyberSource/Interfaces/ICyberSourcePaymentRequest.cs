/*
 * Describes a gateway payment request. It covers access and merchant identifiers, signing fields,
 * amount and currency, customer details, line items, categories, and an endpoint URL with embedded
 * HTML. Every member except LineItems is a string.
 */
using System.Collections.Generic;
using SelbeLix.Payment.CyberSource.DataContracts;

namespace SelbeLix.Payment.CyberSource.Interfaces
{
    public interface ICyberSourcePaymentRequest
    {
        string AccessKey { get; set; }
        string MerchantProfileId { get; set; }
        string TransactionUniqueId { get; set; }// used as req_transaction_uuid

        string SignedFieldNames { get; set; }
        string Signature { get; set; }
        string UnSignedFieldNames { get; set; }
       
        string SignedDateTime { get; set; }//signed_date_time.  need UTC format

        string Locale { get; set; }
        string TransactionType { get; set; }

        string ReferenceNumber { get; set; }

        /// <summary>
        /// Held as text. Amounts echoed back in responses are parsed with invariant culture when
        /// validated.
        /// </summary>
        string Amount { get; set; }
        string Currency { get; set; }

        string PaymentToken { get; set; }

        string ConsumerId { get; set; } //username used for sign in to the merchant 
        string DeviceFingerPrintId { get; set; }
        string CustomerIpAddress { get; set; }

        /// <summary>
        /// Kept separately from LineItems; nothing in this interface ties the count to the list's
        /// length.
        /// </summary>
        string LineItemsCount { get; set; }
        List<CyberSourcePaymentLineItem> LineItems { get; set; }

        string MainCategory { get; set; }
        string SubCategory1 { get; set; }
        string SubCategory2 { get; set; }
        string Language { get; set; }

        string EndPointUrl { get; set; }
        string EmbeddedHtmlInBody { get; set; }
    }
}
