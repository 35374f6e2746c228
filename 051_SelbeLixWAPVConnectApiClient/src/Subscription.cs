using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.WindowsAzurePack.Samples.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.ApiClient.DataContracts
{
    /// <summary>
    /// A tenant subscription as the vConnect API takes and returns it (WapSubscriptionsController,
    /// SubscriptionsRepository, SelbeLixAdminClient).
    /// </summary>
    [DataContract]
    public class Subscription
    {
        [DataMember] public string SubscriptionId { get; set; }
        [DataMember] public string SubscriptionName { get; set; }
        [DataMember] public string AdminId { get; set; }
        [DataMember] public string[] CoAdminIds { get; set; }
        [DataMember] public SubscriptionState State { get; set; }
        [DataMember] public int LifeCycleState { get; set; }
        [DataMember] public string LastErrorMessage { get; set; }
        [DataMember] public int[] QuotaIds { get; set; }
        [DataMember] public List<QuotaSetting> QuotaSettings { get; set; }
    }
}
