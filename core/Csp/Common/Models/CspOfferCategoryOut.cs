/*
 * Plain settable record for an offer category: identity, display name, country, locale and rank,
 * with no behavior.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspOfferCategoryOut
    {
        public string Country { get; set; }
        public string Id { get; set; }
        public string Name { get; set; }
        public string Locale { get; set; }
        public int Rank { get; set; }
    }
}
