using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// One CSP licence price line of an import into a pricing profile, with its change action.
    /// </summary>
    public class CSPMeteredPricingDataIn
    {
        public string OfferID { get; set; }
        public string OfferDisplayName { get; set; }
        public decimal ERPPrice { get; set; }
        public DateTime EffectiveStartDate { get; set; }
        public DateTime EffectiveEndDate { get; set; }
        public CSPMeteredPricingActionEnum Action { get; set; }
    }
}
