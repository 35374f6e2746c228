/*
 * Pairs a usage extension's settings with the collector that serves it.
 */
using SelbeLix.Billing.UsageExtensions;

namespace SelbeLix.WAP.Billing.UsageAggregator.RawUsage
{
    internal class UsageExtension
    {
        public UsageExtensionSettings Settings
        {
            get; set;
        }

        public IUsageCollector Collector { get; set; }
    }
}
