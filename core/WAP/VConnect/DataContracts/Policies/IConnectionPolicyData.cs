using SelbeLix.Operations.Common;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Policies
{
    /// <summary>
    /// Stored record contract: the members its entity class and callers use.
    /// </summary>
    public interface IConnectionPolicyData
    {
        int Id { get; set; }
        string Name { get; set; }
        PolicyType PolicyType { get; set; }
        string ScheduleJson { get; set; }
        string SettingJson { get; set; }
        int ConnectionId { get; set; }
        bool IsEnabled { get; set; }
    }
}
