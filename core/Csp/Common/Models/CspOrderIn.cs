/*
 * Order request record for a customer, optionally under a parent subscription; LineItems starts as
 * an empty list, never null at construction.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspOrderIn
    {
        public string WapUserId { get; set; }
        public string ReferenceCustomerId { get; set; }
        public bool IsAddOn { get; set; }
        public string ParentSubscriptionId { get; set; }
        public List<CspOrderLineItemIn> LineItems { get; set; } = new List<CspOrderLineItemIn>();
    }
}
