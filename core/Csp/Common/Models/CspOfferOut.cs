/*
 * Settable record for an offer, with nested category, product and links objects, string lists of
 * prerequisite and upgrade-target offers, and a thumbnail image URI.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspOfferOut
    {
        /// <summary>
        /// Both lists start empty rather than null, so callers can add to them or enumerate them at
        /// once; the nested objects stay null until assigned.
        /// </summary>
        public CspOfferOut()
        {
            PrerequisiteOffers = new List<string>();
            UpgradeTargetOffers = new List<string>();
        }

        public string Billing { get; set; }
        public CspOfferCategoryOut Category { get; set; }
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
        public List<string> PrerequisiteOffers { get; set; }
        public CspProductOut Product { get; set; }
        public int Rank { get; set; }
        public string UnitType { get; set; }
        public List<string> UpgradeTargetOffers { get; set; }
        public string Uri { get; set; }
        public CspOfferLinksOut Links { get; set; }
        public string ThumbnailImageUri { get; set; }
    }
}
