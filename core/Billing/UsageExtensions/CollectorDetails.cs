/*
 * Describes a collector: what it collects for and its request batch size.
 */
namespace SelbeLix.Billing.UsageExtensions
{
    public class CollectorDetails
    {
        public string CollectionFor { get; set; }
        public int RequestBatchSize { get; set; }
    }
}
