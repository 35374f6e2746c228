using SelbeLix.Operations.Common;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// Stored record contract: the members its entity class and callers use.
    /// </summary>
    public interface IUsageRecordData
    {
        IEnumerable<IUsageRecordProperty> Properties { get; set; }
        IEnumerable<IUsageRecordProperty> Resources { get; set; }
        long EventId { get; set; }
        string ExternalRecordId { get; set; }
        string ResourceId { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        string ServiceType { get; set; }
        string SubscriptionId { get; set; }
    }
}
