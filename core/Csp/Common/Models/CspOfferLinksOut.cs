/*
 * Holds an offer's learn-more link as a nested CspLinkOut, null until set.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspOfferLinksOut
    {
        public CspLinkOut LearnMore { get; set; }
    }
}
