/*
 * Models an Azure Stack offer as nested plain objects whose lowercase property names match the
 * JSON fields noted beside them. The offer wraps a properties object, which lists base plan ids
 * and add-on plans, and each add-on has its own acquisition cap.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts.AzureStack
{
    public class AzureStackOffer
    {
        public string id { get; set; }	//: "string",
        public string name { get; set; }	//: "string",
        public string type { get; set; } 	//: "string",
        public string location { get; set; } 	//: "string",
        public AzureStackOfferProperties properties { get; set; }	//{}

        /// <summary>
        /// Creating properties up front lets callers set nested fields on a new offer without a
        /// null check.
        /// </summary>
        public AzureStackOffer()
        {
            properties = new AzureStackOfferProperties();
        }
    }

    public class AzureStackOfferProperties
    {
        public string name { get; set; }	//: "string",
        public string displayName { get; set; }	//: "string",
        public string description { get; set; }	//: "string",
        public string externalReferenceId { get; set; }	//: "string",
        public string state { get; set; }	 //Private, Public
        public int subscriptionCount { get; set; }	//: 0,
        public int maxSubscriptionsPerAccount { get; set; }	//: 0,
        public List<string> basePlanIds { get; set; } //[...]
        public List<AzureStackOfferPropertiesAddonPlans> addonPlans { get; set; }	//[...]

        /// <summary>
        /// Both lists start empty, so callers can add or iterate at once, though a setter can still
        /// replace them with null.
        /// </summary>
        public AzureStackOfferProperties()
        {
            basePlanIds = new List<string>();
            addonPlans = new List<AzureStackOfferPropertiesAddonPlans>();
        }
    }

    public class AzureStackOfferPropertiesAddonPlans
    {
        public string planId { get; set; }	//: "string"
        public int maxAcquisitionCount { get; set; }	// : 0
    }
}
