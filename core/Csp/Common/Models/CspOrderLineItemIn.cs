/*
 * One requested order line with number, offer, friendly name, quantity and partner-of-record
 * strings; nothing here checks the values.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspOrderLineItemIn
    {
        public int LineItemNumber { get; set; }
        public string OfferId { get; set; }
        public string FriendlyName { get; set; }
        public int Quantity { get; set; }
        public string PartnerIdOnRecord { get; set; }
    }
}
