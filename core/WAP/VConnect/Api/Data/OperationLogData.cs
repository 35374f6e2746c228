/*
 * Stores one operation log entry in OperationLogs: who acted on which resource, the message and
 * stack trace, the server and the level. SubscriptionId has a non-unique index, so many entries
 * can share one subscription. OpLogLevels supplies the level strings for the LogLevel column,
 * which allows 20 characters.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("OperationLogs")]
    public class OperationLogData : IOperationLogData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public long PreviousOpId { get; set; }
        [MaxLength(128), Index("IX_SubscriptionId", IsUnique = false)]
        public string SubscriptionId { get; set; }
        [MaxLength(128)]
        public string UserId { get; set; }
        [MaxLength(128)]
        public string ResourceType { get; set; }
        [MaxLength(128)]
        public string ResourceId { get; set; }
        [MaxLength(128)]
        public string ResourceName { get; set; }
        public string OpMessage { get; set; }
        public string StackTrace { get; set; }
        [MaxLength(128)]
        public string ServerName { get; set; }
        public DateTime OpTime { get; set; }
        public DateTime Timestamp { get; set; }

        // DEBUG/INFO/WARNING/ERROR
        [MaxLength(20)]
        public string LogLevel { get; set; }
        public OperationLogData()
        {
            // Timestamp starts at SQL Server's smallest datetime so that an unmapped value can
            // still be saved. The copying constructor chains here before DataMapper.Map, which may
            // overwrite it.
            Timestamp = SqlDateTime.MinValue.Value;
        }
        public OperationLogData(IOperationLogData data)
            : this()
        {
            DataMapper.Map(data, this);
        }
    }

    // Constant values for OpLogLevel
    public class OpLogLevels
    {
        /// <summary>
        /// Each constant is at most 7 characters, which fits LogLevel's MaxLength of 20.
        /// </summary>
        public const string DEBUG   = "DEBUG";
        public const string INFO    = "INFO";
        public const string WARNING = "WARNING";
        public const string ERROR   = "ERROR";
    }
}
