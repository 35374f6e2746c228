/*
 * Entity for one row of the CallLogs table. It records a call by a user to a method and target
 * resource, with the subscription, host, message, error flag and timestamp. It can be built empty
 * or copied from any ICallLogData.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("CallLogs")]
    public class CallLogData : ICallLogData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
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

        public CallLogData() {
            // Keeps an unset Timestamp inside SQL Server's datetime range.
            Timestamp = SqlDateTime.MinValue.Value;
        }

        public CallLogData(ICallLogData data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
