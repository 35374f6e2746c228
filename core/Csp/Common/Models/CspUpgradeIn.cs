/*
 * Incoming upgrade option: eligibility, quantity, upgrade type and the target CspOfferIn, with no
 * error list.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.Csp.Common.Models
{
    public class CspUpgradeIn
    {
        public bool IsEligible { get; set; }
        public int Quantity { get; set; }
        public CspOfferIn TargetOffer { get; set; }
        public string UpgradeType { get; set; }
    }
}
