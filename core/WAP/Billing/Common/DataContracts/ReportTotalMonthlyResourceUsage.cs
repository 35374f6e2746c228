/*
 * Report row pairing a resource name with its total usage cost.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ReportTotalMonthlyResourceUsage
    {
        public string ResourceName { get; set; }
        public decimal TotalUsageCost { get; set; }
    }
}
