/*
 * Declares the stored fields of one operation log entry. They are its key, a link to a previous
 * entry's id, the subscription and user, the resource acted on, the message, a stack trace, the
 * server, the operation time, a timestamp and the log level.
 */
using SelbeLix.Operations.Common;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// Stored record contract: the members its entity class and callers use.
    /// </summary>
    public interface IOperationLogData
    {
        long Id { get; set; }
        long PreviousOpId { get; set; }
        string SubscriptionId { get; set; }
        string UserId { get; set; }
        string ResourceType { get; set; }
        string ResourceId { get; set; }
        string ResourceName { get; set; }
        string OpMessage { get; set; }
        string StackTrace { get; set; }
        string ServerName { get; set; }
        DateTime OpTime { get; set; }
        DateTime Timestamp { get; set; }
        string LogLevel { get; set; }
    }
}
