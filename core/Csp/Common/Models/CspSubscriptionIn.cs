using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    /// <summary>
    /// A change to a CSP subscription: quantity, name or upgrade.
    /// </summary>
    public class CspSubscriptionIn
    {
        public string Id { get; set; }
        public string AdminId { get; set; }
        public string CustomerTenantId { get; set; }
        public string WapSubscriptionId { get; set; }
        public string FriendlyName { get; set; }
        public int Quantity { get; set; }
        public CspUpgradeIn Upgrade { get; set; }
    }
}
