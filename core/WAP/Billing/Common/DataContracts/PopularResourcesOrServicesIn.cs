/*
 * Request for popular resources or services. It selects the kind through an enum, the billing
 * cycle type and a list of cycle filter options. The options list is created empty, so callers can
 * add without a null check.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class PopularResourcesOrServicesIn
    {
        public PopularResourcesOrServicesIn()
        {
            BillingCycleFilterOptions = new List<BillingCycleFilterOption>();
        }
        public PopularResourcesOrServicesEnum PopularResourcesOrServicesType { get; set; }
        public BillingCycleEnum BillingCycleType { get; set; }
        public List<BillingCycleFilterOption> BillingCycleFilterOptions { get; set; }
    }
}
