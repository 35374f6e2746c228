/*
 * Custom key/value properties to apply to a subscription, by subscription ID.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class SubscriptionPropertiesIn
    {
        public string SubscriptionId { get; set; }

        public Dictionary<string, string> CustomSubscriptionProperties { get; set; }
    }
}
