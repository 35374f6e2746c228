/*
 * Models an Azure Stack plan in the same way as an offer: top-level identity fields plus a
 * properties object that holds the plan's quota ids.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts.AzureStack
{
    public class AzureStackPlan
    {
        public string id { get; set; } 	//: "string",
        public string name { get; set; } 	//: "string",
        public string type { get; set; } 	//: "string",
        public string location { get; set; } 	//: "string",
        public AzureStackPlanProperties properties { get; set; }	//{}

        public AzureStackPlan()
        {
            properties = new AzureStackPlanProperties();
        }
    }

    public class AzureStackPlanProperties
    {
        public string name { get; set; } 	//: "string",
        public string displayName { get; set; } 	//: "string",
        public string description { get; set; } 	//: "string",
        public int subscriptionCount { get; set; } 	//: 0,
        public List<string> quotaIds { get; set; }  //[...]
        /// <summary>
        /// Starts quotaIds empty so that a newly built plan can take quota ids without a null
        /// check.
        /// </summary>
        public AzureStackPlanProperties()
        {
            quotaIds = new List<string>();
        }
    }
}
