/*
 * Settable record for an offer with nested category, product and links objects; unlike CspOfferOut
 * it has no prerequisite or upgrade-target lists and no thumbnail. MinimumQuantity and
 * MaximumQuantity are plain ints, and nothing here checks their range.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspOfferIn
    {
        public string Billing { get; set; }
        public CspOfferCategoryIn Category { get; set; }
        public string Country { get; set; }
        public string Description { get; set; }
        public string Id { get; set; }
        public bool IsAddOn { get; set; }
        public bool IsAutoRenewable { get; set; }
        public bool IsAvailableForPurchase { get; set; }
        public string Locale { get; set; }
        public int MaximumQuantity { get; set; }
        public int MinimumQuantity { get; set; }
        public string Name { get; set; }
        public CspProductIn Product { get; set; }
        public int Rank { get; set; }
        public string UnitType { get; set; }
        public string Uri { get; set; }
        public CspOfferLinksIn Links { get; set; }
    }
}
