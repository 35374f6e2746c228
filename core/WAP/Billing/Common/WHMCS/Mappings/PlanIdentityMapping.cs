namespace SelbeLix.WAP.Billing.Common.WHMCS.Mappings
{
    /// <summary>
    /// Links a portal plan id to its billing record via ExternalId.
    /// </summary>
    public class PlanIdentityMapping : IdentityMapping
    {
        private PlanIdentityMapping()
            : base()
        { }

        public PlanIdentityMapping(string planId)
            : base(planId)
        { }

        public string ExternalId { get; set; }
    }
}
