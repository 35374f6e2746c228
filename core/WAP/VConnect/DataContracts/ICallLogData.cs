/*
 * Declares a stored call-log record: who called which method, against which resource and
 * subscription, on which host, with a message, error flag and timestamp.
 */
using SelbeLix.Operations.Common;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    /// <summary>
    /// Stored record contract: the members its entity class and callers use.
    /// </summary>
    public interface ICallLogData
    {
        int Id { get; set; }
        string TrackingId { get; set; }
        string CallingUserId { get; set; }
        string CallingMethodName { get; set; }
        string TargetResourceName { get; set; }
        string TargetData { get; set; }
        string SubscriptionId { get; set; }
        string HostServer { get; set; }
        string Message { get; set; }
        bool IsError { get; set; }
        /// <summary>
        /// Unlike the e-mail dispatch times, Timestamp is not nullable.
        /// </summary>
        DateTime Timestamp { get; set; }
    }
}
