using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspCustomerSubscriptionsIn
    {
        public string CustomerId { get; set; }
        public string OfferSubscriptionId { get; set; }
        public string FriendlyName { get; set; }
        public int Quantity { get; set; }
        public string Status { get; set; }
    }
}
