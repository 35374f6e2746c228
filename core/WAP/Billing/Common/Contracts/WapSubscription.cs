using System.Collections.Generic;
using System.Runtime.Serialization;
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// A subscription as the WAP resource-provider hooks and the billing clients send it to the
    /// billing API (add, update, subscription notifications).
    /// </summary>
    [DataContract(Namespace = "http://schemas.microsoft.com/windowsazure")]
    public class WapSubscription : IExtensibleDataObject
    {
        [DataMember] public string SubscriptionId { get; set; }
        [DataMember] public string SubscriptionName { get; set; }
        [DataMember] public string AdminId { get; set; }
        [DataMember] public List<string> CoAdminIds { get; set; }
        [DataMember] public int State { get; set; }
        [DataMember] public int LifeCycleState { get; set; }
        [DataMember] public string LastErrorMessage { get; set; }
        [DataMember] public List<QuotaSetting> QuotaSettings { get; set; }
        public ExtensionDataObject ExtensionData { get; set; }
    }
}
