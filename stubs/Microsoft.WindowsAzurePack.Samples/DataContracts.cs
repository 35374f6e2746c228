// Stand-in for the Windows Azure Pack sample billing data contracts (Microsoft.WindowsAzurePack.Samples.DataContracts),
// as plain data classes.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Microsoft.WindowsAzurePack.Samples.DataContracts
{
    public enum SubscriptionState { Registered = 0, Active = 1, Suspended = 2, Deleted = 3, Expired = 4, Warned = 5, Unknown = 6 }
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
