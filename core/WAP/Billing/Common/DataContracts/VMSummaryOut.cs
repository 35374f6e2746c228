using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// One virtual machine's runtime in a month, as the VM summary report lists it.
    /// </summary>
    public class VMSummaryOut
    {
        public string SubscriptionId { get; set; }
        public string Admin { get; set; }
        public string ResourceOwner { get; set; }
        public string VMName { get; set; }
        public double VMRuntime { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string PlanName { get; set; }
    }
}
