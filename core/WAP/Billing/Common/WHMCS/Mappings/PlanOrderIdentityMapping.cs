namespace SelbeLix.WAP.Billing.Common.WHMCS.Mappings
{
    /// <summary>
    /// Keyed by subscription id alone, so a subscription maps to one billing order; PlanId records
    /// its plan.
    /// </summary>
    public class PlanOrderIdentityMapping : IdentityMapping
    {
        private PlanOrderIdentityMapping()
            : base()
        { }

        public PlanOrderIdentityMapping(string subscriptionId) : base(subscriptionId)
        { }

        public string ExternalId { get; set; }

        public string PlanId { get; set; }
    }
}
