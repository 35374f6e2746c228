using SelbeLix.Operations.Common;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// Stored record contract: the members its entity class and callers use.
    /// </summary>
    public interface ISubscriptionVUserData
    {
        int Id { get; set; }
        string SubscriptionId { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        string PreviousPassword { get; set; }
        bool IsPasswordChangeInProgress { get; set; }
        DateTime LastUpdatedTime { get; set; }
    }
}
