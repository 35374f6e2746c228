/*
 * Wrapper whose value list starts empty, so an empty result can be enumerated without a null
 * check.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class AzureStackSubscriptionInfoList
    {
        public AzureStackSubscriptionInfoList()
        {
            this.value = new List<AzureStackSubscriptionInfo>();
        }

        public List<AzureStackSubscriptionInfo> value { get; set; }
    }
}
