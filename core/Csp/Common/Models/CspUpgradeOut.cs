/*
 * Returned upgrade option; it mirrors CspUpgradeIn with a CspOfferOut target and an UpgradeErrors
 * list that starts empty instead of null.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspUpgradeOut
    {
        public bool IsEligible { get; set; }
        public int Quantity { get; set; }
        public CspOfferOut TargetOffer { get; set; }
        public List<CspUpgradeErrorOut> UpgradeErrors { get; set; } = new List<CspUpgradeErrorOut>();
        public string UpgradeType { get; set; }
    }
}
