/*
 * Output listing the billing cycle type and its filter options. The option list is created empty
 * in the constructor, so it is never null unless a caller replaces it.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class PopularResourceOrServicseFilterOut
    {
        public PopularResourceOrServicseFilterOut()
        {
            BillingCycleFilterOptionList = new List<BillingCycleFilterOption>();
        }

        public BillingCycleEnum BillingCycleType { get; set; }
        public List<BillingCycleFilterOption> BillingCycleFilterOptionList { get; set; }
    }
}
