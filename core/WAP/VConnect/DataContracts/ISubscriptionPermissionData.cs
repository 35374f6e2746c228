using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// Stored record contract: the members its entity class and callers use.
    /// </summary>
    public interface ISubscriptionPermissionData
    {
        int Id { get; set; }
        string SubscriptionId { get; set; }
        string PermissionName { get; set; }
        string Category { get; set; }
    }
}
