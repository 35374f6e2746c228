/*
 * Bundles existing subscription mappings with the registered subscriptions eligible for mapping.
 * The parameterless constructor starts both lists empty.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class SubscriptionMapperOut
    {
        public SubscriptionMapperOut()
        {
            SubscriptionMappedDataList = new List<SubscriptionMapper>();
            EligibleRegisteredSubscriptionIdList = new List<EligibleRegisteredSubscriptionData>();
        }
        /// <summary>
        /// The two empty lists are replaced at once by the arguments. The object therefore holds
        /// the caller's own list references, so later changes to those lists show here, and null
        /// arguments leave the properties null.
        /// </summary>
        public SubscriptionMapperOut(List<SubscriptionMapper> subscriptionMapperData, List<EligibleRegisteredSubscriptionData> eligibleSubscriptionIdList)
        {
            SubscriptionMappedDataList = new List<SubscriptionMapper>();
            EligibleRegisteredSubscriptionIdList = new List<EligibleRegisteredSubscriptionData>();
            SubscriptionMappedDataList = subscriptionMapperData;
            EligibleRegisteredSubscriptionIdList = eligibleSubscriptionIdList;
        }

        public List<SubscriptionMapper> SubscriptionMappedDataList { get; set; }
        public List<EligibleRegisteredSubscriptionData> EligibleRegisteredSubscriptionIdList { get; set; }
    }
}
