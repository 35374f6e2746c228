/*
 * Carries one operation log entry to API callers as plain settable properties, built either empty
 * or from any IOperationLogData.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    /// <summary>
    /// One operation log entry as the API returns it.
    /// </summary>
    public class OperationLogInfo : IOperationLogData
    {
        public long Id { get; set; }
        public long PreviousOpId { get; set; }
        public string SubscriptionId { get; set; }
        public string UserId { get; set; }
        public string ResourceType { get; set; }
        public string ResourceId { get; set; }
        public string ResourceName { get; set; }
        public string OpMessage { get; set; }
        public string StackTrace { get; set; }
        public string ServerName { get; set; }
        public DateTime OpTime { get; set; }
        public DateTime Timestamp { get; set; }
        public string LogLevel { get; set; }

        /// <summary>
        /// Builds an empty entry: strings are null, ids are zero and both times are
        /// DateTime.MinValue.
        /// </summary>
        public OperationLogInfo()
        {
        }

        public OperationLogInfo(IOperationLogData data)
        {
            // Fills this instance from data through DataMapper.Map, with the source passed first
            // and the target second.
            DataMapper.Map(data, this);
        }
    }
}
