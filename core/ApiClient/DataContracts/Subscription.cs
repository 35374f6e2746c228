using System.Collections.Generic;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.ApiClient.DataContracts
{
    /// <summary>
    /// The state of a subscription as the portal sends it.
    /// </summary>
    public enum SubscriptionState
    {
        Registered,
        Active,
        Suspended,
        Deleted
    }

    /// <summary>
    /// A subscription as the portal sends it to vConnect: its owner and co-admins, state, quota
    /// settings and the named quotas linked to it.
    /// </summary>
    public class Subscription
    {
        public string SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }
        public string AdminId { get; set; }
        public List<string> CoAdminIds { get; set; }
        public SubscriptionState State { get; set; }
        public int LifeCycleState { get; set; }
        public string LastErrorMessage { get; set; }
        public List<QuotaSetting> QuotaSettings { get; set; }
        public int[] QuotaIds { get; set; }
    }
}
