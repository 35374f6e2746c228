/*
 * Input form of an offer category that adds nothing to CspBaseOfferCategory.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspOfferCategoryIn : CspBaseOfferCategory
    {
    }
}
