/*
 * Declares the stored fields of a backup schedule as settable properties. They cover its key, job
 * id, schedule id and schedule name, the connection and its type, a type text, the VM platform,
 * the subscription, the creation time and a Resources text.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Backups
{
    /// <summary>
    /// Stored record contract: the members its entity class and callers use.
    /// </summary>
    public interface IBackupScheduleInfo
    {
        long Id { get; set; }
        string JobId { get; set; }
        int ConnectionId { get; set; }
        ConnectionTypeEnum ConnectionType { get; set; }
        string ScheduleName { get; set; }
        string Type { get; set; }
        string VMPlatform { get; set; }
        string SubscriptionId { get; set; }
        DateTime CreatedTime { get; set; }
        string ScheduleId { get; set; }
        string Resources { get; set; }
    }
}
