using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// Stored record contract: the members its entity class and callers use.
    /// </summary>
    public interface IUsageRecordProperty
    {
        IUsageRecordData UsageRecord { get; }
        string Key { get; set; }
        string Value { get; set; }
        long UsageRecordId { get; set; }
    }
}
