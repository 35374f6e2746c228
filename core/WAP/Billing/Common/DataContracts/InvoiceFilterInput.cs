/*
 * Filters invoices by month and status, with matching equality and hashing, and renders itself as
 * URL query text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class InvoiceFilterInput
    {
        public DateTime InvoiceMonth { get; set; }
        public string InvoiceStatus { get; set; }
        
        /// <summary>
        /// Status matching is ordinal and case-sensitive.
        /// </summary>
        public override bool Equals(object obj)
        {
            InvoiceFilterInput input = obj as InvoiceFilterInput;
            if (input == null)
                return false;
            return input.InvoiceStatus == this.InvoiceStatus
                && input.InvoiceMonth == this.InvoiceMonth;
        }

        /// <summary>
        /// Hashes the same two fields Equals compares, so equal filters hash alike; a null status
        /// contributes 0.
        /// </summary>
        public override int GetHashCode()
        {
            return (this.InvoiceMonth.GetHashCode() * 397)
                   ^ (this.InvoiceStatus != null ? this.InvoiceStatus.GetHashCode() : 0);
        }

        /// <summary>
        /// Formats the month with the invariant culture and URL-encodes both values; a null status
        /// is left out and parts join with "&amp;", without a leading "?".
        /// </summary>
        public string AsQueryString()
        {
            List<string> parts = new List<string>();
            if (InvoiceMonth != null)
            {
                parts.Add("InvoiceMonth=" + HttpUtility.UrlEncode(InvoiceMonth.ToString(CultureInfo.InvariantCulture)));
            }

            if (InvoiceStatus != null)
            {
                parts.Add("InvoiceStatus=" + HttpUtility.UrlEncode(InvoiceStatus));
            }
            return string.Join("&", parts);
        }
    }

    public class InvoiceDateInfo
    {
        public DateTime? MinDate { get; set; }
        public DateTime? MaxDate { get; set; }
    }
}
