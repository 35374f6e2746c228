/*
 * Totals for VMs, databases and CSP licences. Counts are integers, and costs are kept as
 * preformatted strings.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ResourceSummary
    {
        public ResourceSummary()
        {

        }
  
        public int TotalVmCount { get; set; }

        public int TotalDbCount { get; set; }

        public int TotalCspCount { get; set; }

        public string TotalVmCost { get; set; }

        public string TotalDbCost { get; set; }

        public string TotalCspCost { get; set; }
    }
}
