namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// One WAP plan's value of a quota setting of a service (null when the plan's service quota
    /// has no such setting).
    /// </summary>
    public class PlanServiceQuota
    {
        public string PlanId { get; set; }
        public string PlanName { get; set; }
        public string QuotaName { get; set; }
        public string QuotaValue { get; set; }
    }
}
