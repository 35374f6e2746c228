/*
 * Holds an offer's learn-more link as a nested CspLinkIn, null until set.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspOfferLinksIn
    {
        public CspLinkIn LearnMore { get; set; }
    }
}
