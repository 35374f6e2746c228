/*
 * A service's usage readings together with a success flag and an error message. Usages starts as
 * an empty list, so callers can add readings even when retrieval failed.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class ResourceUsageSummaryIn
    {
        public ResourceUsageSummaryIn()
        {
            Usages = new List<ResourceUsageIn>();
        }

        public string ServiceName { get; set; }
        public string ServiceDisplayName { get; set; }
        public bool RetrievedSuccessfully { get; set; }
        public string ErrorMessage { get; set; }
        public List<ResourceUsageIn> Usages { get; set; }
    }
}
