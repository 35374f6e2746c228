using System;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// A call log entry to store, as the platform operations fill it in.
    /// </summary>
    public class CallLogIn : ICallLogData
    {
        public int Id { get; set; }

        public string TrackingId { get; set; }

        public string CallingUserId { get; set; }

        public string CallingMethodName { get; set; }

        public string TargetResourceName { get; set; }

        public string TargetData { get; set; }

        public string SubscriptionId { get; set; }

        public string HostServer { get; set; }

        public string Message { get; set; }

        public bool IsError { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
