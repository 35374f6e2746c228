// Stand-in for the Windows Azure Pack sample billing data contracts (Microsoft.WindowsAzurePack.Samples.DataContracts),
// as plain data classes.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.WindowsAzurePack.Samples.DataContracts
{
    public enum SubscriptionState { Registered = 0, Active = 1, Suspended = 2, Deleted = 3, Expired = 4, Warned = 5, Unknown = 6, Disabled = 7 }
    public enum ActivationSyncState { Synced = 0, Syncing = 1, OutOfSync = 2 }
    public enum QuotaSyncState { InSync = 0, Syncing = 1, OutOfSync = 2 }

    [DataContract]
    public class QuotaUpdateResultBatch
    {
        public QuotaUpdateResultBatch() { UpdatedSubscriptionIds = new List<string>(); FailedSubscriptionIds = new List<string>(); }
        [DataMember] public IList<string> UpdatedSubscriptionIds { get; set; }
        [DataMember] public IList<string> FailedSubscriptionIds { get; set; }
    }
}

namespace Microsoft.WindowsAzurePack.Samples.DataContracts
{
    /// <summary>A billing subscription record as the billing sample keeps it.</summary>
    public interface IBillingSubscription { }
}

namespace Microsoft.WindowsAzurePack.Samples.DataContracts
{
    using System;

    /// <summary>A subscription as the billing sample's notifications carry it.</summary>
    [DataContract]
    public class Subscription
    {
        [DataMember] public string SubscriptionID { get; set; }
        [DataMember] public string SubscriptionName { get; set; }
        [DataMember] public string AccountAdminLiveEmailId { get; set; }
        [DataMember] public string ServiceAdminLiveEmailId { get; set; }
        [DataMember] public string PlanId { get; set; }
        [DataMember] public SubscriptionState State { get; set; }
        [DataMember] public ActivationSyncState ActivationSyncState { get; set; }
        [DataMember] public QuotaSyncState QuotaSyncState { get; set; }
        [DataMember] public DateTime Created { get; set; }
        [DataMember] public string LastErrorMessage { get; set; }
        [DataMember] public string OfferCategory { get; set; }
        [DataMember] public string OfferFriendlyName { get; set; }
        [DataMember] public string RegisteredServices { get; set; }
    }
}
