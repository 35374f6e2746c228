/*
 * Pairs an optional pricing profile ID with a list of CSP offer categories. Neither value is
 * initialized here.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class ServiceQuota
    {
        public int? PricingProfileId { get; set; }
        public List<string> AvailableCSPOfferCategories { get; set; }
    }
}
