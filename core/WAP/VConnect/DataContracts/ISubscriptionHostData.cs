using SelbeLix.Operations.Common;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// Stored record contract: the members its entity class and callers use.
    /// </summary>
    public interface ISubscriptionHostData
    {
        int Id { get; set; }
        string SubscriptionId { get; set; }
        int VSphereConnectionId { get; set; }
        long RPReservedMemoryMB { get; set; }
        int RPReservedCpuMHZ { get; set; }
    }
}
