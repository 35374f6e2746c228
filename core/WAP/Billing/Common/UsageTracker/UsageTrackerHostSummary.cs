/*
 * Totals for hosts, CPU cores and memory. Memory is a long byte count because it can exceed the
 * int range.
 */
namespace SelbeLix.WAP.Billing.Common.UsageTracker
{
    public class UsageTrackerHostSummary
    {
        public int TotalHosts { get; set; }

        public long TotalMemorySizeBytes { get; set; }

        public int TotalCpuCores { get; set; }
    }
}
