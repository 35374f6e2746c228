/*
 * Pairs a registered subscription id with its admin id. SubscriptionString joins them, so admin1
 * and s1 give "admin1(s1)".
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
   public class EligibleRegisteredSubscriptionData
    {
        public string EligibleRegisteredSubscriptionId { get; set; }
        public string AdminId { get; set; }
        public string SubscriptionString { get { return AdminId + "(" + EligibleRegisteredSubscriptionId + ")"; } }
    }

}
