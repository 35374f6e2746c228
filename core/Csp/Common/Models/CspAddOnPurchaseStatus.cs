/*
 * Records whether the add-on with this Id and FriendlyName has been purchased.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspAddOnPurchaseStatus
    {
        public string Id { get; set; }
        public string FriendlyName { get; set; }
        public bool IsAddOnPurchased { get; set; }
    }
}
