/*
 * Links a user name to a subscription, with a record id and a last update time.
 */
using System;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class SubscriptionVUserOut
    {
        public int Id { get; set; }

        public string SubscriptionId { get; set; }

        public string UserName { get; set; }

        public DateTime LastUpdatedTime { get; set; }
    }
}
