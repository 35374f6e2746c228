// Stand-in for the Windows Azure Pack resource-provider quota contracts (Microsoft.WindowsAzure.Server.AdminManagement.DataContracts),
// as plain data classes.
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.WindowsAzure.Server.Management;

namespace Microsoft.WindowsAzure.Server.AdminManagement.DataContracts
{
    [CollectionDataContract]
    public class ServiceQuotaSettingList : List<ServiceQuotaSetting> { }

    [DataContract]
    public class QuotaUpdateBatch
    {
        [DataMember] public IList<string> SubscriptionIdsToUpdate { get; set; }
        [DataMember] public ServiceQuotaSettingList BaseQuota { get; set; }
        [DataMember] public IList<ServiceQuotaSettingList> AddOnQuotas { get; set; }
    }
}
