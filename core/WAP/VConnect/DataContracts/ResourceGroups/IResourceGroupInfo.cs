using SelbeLix.Operations.Common;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceGroups
{
    /// <summary>
    /// Stored record contract: the members its entity class and callers use.
    /// </summary>
    public interface IResourceGroupInfo
    {
        long Id { get; set; }
        string SubscriptionId { get; set; }
        string Name { get; set; }
        ResourceGroupProvisioningStatus ProvisioningStatus { get; set; }
        DateTime? CreatedTime { get; set; }
        DateTime? LastUpdatedTime { get; set; }
    }
}
