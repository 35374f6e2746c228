using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// The credit left this month on a credit definition, and when the definition expires.
    /// </summary>
    public class RemainingResourceCreditOut
    {
        public long ResourceCreditDefinitionId { get; set; }
        public string MeteredResourcePricingName { get; set; }
        public decimal RemainingCredit { get; set; }
        public DateTime? ExpiryDate { get; set; }
    }
}
