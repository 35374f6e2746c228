/*
 * Request given to a collector: IDs to process, a subscription ID map, response batch size and
 * free-form JSON details.
 */
using System.Collections.Generic;

namespace SelbeLix.Billing.UsageExtensions
{
    public class UsageCollectionInput
    {
        public List<string> ToProcessIds { get; set; }
        public Dictionary<string, string> VacSubscriptionIds { get; set; }
        public long ResponseBatchSize { get; set; }
        public string AdditionalDetailsJson { get; set; }
    }
}
