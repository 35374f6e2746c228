/*
 * Call-log shapes: CallLogFilter holds the criteria for listing entries, and CallLogOut is one
 * returned entry, filled from an ICallLogData record by DataMapper.Map. The filter's Timestamp is
 * a string while the entry's is a DateTime, so a filter value must be parsed before it can be
 * compared.
 */
using System;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    public class CallLogFilter
    {
        public string CallingUserId { get; set; }
        public string TargetResourceName { get; set; }
        public string SubscriptionId { get; set; }
        public bool IsShowErrorLogsOnly { get; set; }
        public string Timestamp { get; set; }
    }

    public class CallLogOut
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

        /// <summary>
        /// Leaves every property at its default: null strings, 0, false and DateTime.MinValue.
        /// </summary>
        public CallLogOut()
        {

        }

        public CallLogOut(ICallLogData data)
        {
            DataMapper.Map(data, this);
        }
    }
}
