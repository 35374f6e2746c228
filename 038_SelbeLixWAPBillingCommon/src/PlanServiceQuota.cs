namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// One plan's setting of a service quota: the quota's value in the plan, or null when the
    /// plan's service quota does not set it.
    /// </summary>
    public class PlanServiceQuota
    {
        public string PlanId { get; set; }

        public string PlanName { get; set; }

        public string QuotaName { get; set; }

        public string QuotaValue { get; set; }
    }
}
